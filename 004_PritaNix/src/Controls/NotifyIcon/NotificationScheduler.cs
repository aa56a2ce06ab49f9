/*
 * Queues custom balloon popups for a tray icon and shows them one at a time, coordinating with
 * other running instances over cross-process message channels so that only one of them has a popup
 * on screen. Balloon drops ignored and duplicate balloons, enqueues the rest and starts a
 * one-second timer. On each tick, unless paused or waiting, the scheduler asks the other instances
 * on PopupRequest whether a popup is open and waits 700 ms for a Denied answer. If none came, it
 * tells them to wait and shows the next balloon on the UI thread. OnMessageReceived answers the
 * other instances' requests, records answers to this instance's tokens, and sets WaitCounter from
 * their wait messages.
 */
using AlbeLix.Tools.Application;
using Hardcodet.Wpf.TaskbarNotification;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using XDMessaging;
using System.Threading;
using System.Windows.Media.Effects;


namespace PritaNix.Controls.NotifyIcon
{
    public class NotificationScheduler : TaskbarIcon, IDisposable
    {
        /// <summary>
        /// Prefix of the persistent-store key whose true value suppresses a balloon; for an ignore
        /// key "Update", Balloon reads "IgnoreNotification.Update".
        /// </summary>
        public const string ignorePrefix = "IgnoreNotification.";
		#region fields
		
		private static  NotificationScheduler _instance = null;
        System.Threading.Timer _timer;

        /// <summary>
        /// Maps each request token to the Denied answer received for it. The value stays an empty
        /// string until an answer arrives. Pool threads and the UI thread both use it.
        /// </summary>
        private ConcurrentDictionary<string, string> AwaitingMessages = new ConcurrentDictionary<string, string>();    
        #endregion


        #region Properties

        public static NotificationScheduler Instance {
			get {
                // Created on first read; the constructor also assigns _instance, so constructing
                // another scheduler replaces what Instance returns.
                return _instance ?? (_instance = new NotificationScheduler()); 
            }
        }

        /// <summary>
        /// Static and public, so every scheduler shares one queue; Item3 is the display time in
        /// milliseconds, with zero or less meaning none.
        /// </summary>
        public static Queue<Tuple<UserControl, PopupAnimation,int>> _queueBalloons = new Queue<Tuple<UserControl,PopupAnimation,int>>();

        /// <summary>
        /// While true, ticks do nothing: they neither show balloons nor count down WaitCounter.
        /// </summary>
        public bool PauseNotifications = false;
        public XDMessagingClient Client = new XDMessagingClient();

        private IXDListener _listener; 


		public const string PopupRequest = "PopupRequest";
		public const string PopupAnswer = "PopupAnswer";
		public const string PopupWait = "PopupWait";
		
		public const string Status = "Status";
		
		
		/// <summary>
		/// Marks the queue size in Denied replies; the handler writes this text and the tick parses
		/// it back, so both sides depend on this exact string.
		/// </summary>
		public const string queueSizeIndicator = " (Queue.Count=";
        private IXDBroadcaster _broadcast;
        /// <summary>
        /// Number of timer ticks, about one second each, to skip before asking again; set from
        /// another instance's Denied reply or PopupWait message.
        /// </summary>
        private int WaitCounter = 0;
        /// <summary>
        /// The balloon last handed to the tray icon, or null after CloseBalloon; while it is set,
        /// Balloon refuses a new balloon with the same ignore key.
        /// </summary>
        private Tuple<UserControl, PopupAnimation, int> actualTupleShown;

        /// <summary>
        /// Every outgoing message starts with this name, and OnMessageReceived drops messages that
        /// start with it, so an instance ignores its own broadcasts.
        /// </summary>
        private string AppName = AlbeLix.Properties.Settings.Default.AppName;

        #endregion

        public Tuple<UserControl, PopupAnimation, int> ActualTupleShown
        {
            get { return actualTupleShown; }
        }

        #region Constructors
        /// <summary>
        /// Calling init here subscribes to the channels and announces this instance before any
        /// balloon can be queued.
        /// </summary>
        public NotificationScheduler() {
            _instance = this;
            init();
        }
        #endregion

        #region API
        /// <summary>
        /// Zobrazí balónKbez viditelného času, animuje defaultne jako slide
        /// </summary> 
        public bool Balloon(UserControl balloon, int millisecondsOrZeroTime = 0, 
            PopupAnimation animationType = PopupAnimation.Slide, bool jumpBeforeQueue = false)
        {

            // A balloon whose model has an ignore key stored as true in the persistent store is
            // dropped, and false is returned.
            if (balloon.DataContext != null) {
                var model = balloon.DataContext as BalloonModel;
                if (model != null && model.UniqueIgnoreKey!=null &&
                    Static.PersistentStore.Get<bool>(ignorePrefix+model.UniqueIgnoreKey, false)){
                    return false;
                }
            }
            var newTuple = new Tuple<UserControl, PopupAnimation, int>(balloon, animationType, millisecondsOrZeroTime);
            // Jumping ahead rebuilds the queue with the new balloon first and skips the duplicate
            // checks below.
            if (jumpBeforeQueue) {
                var newQueue = new Queue<Tuple<UserControl, PopupAnimation, int>>();
                newQueue.Enqueue(newTuple);
                foreach (var queuedTuple in _queueBalloons) {
                    newQueue.Enqueue(queuedTuple);
                }
                _queueBalloons = newQueue;
            } else {
                var newModel = balloon.DataContext as BalloonModel;
                #region Checking Equality Actual
                // A balloon with the same ignore key as the one showing is refused; two models
                // whose keys are both null count as equal here.
                if (actualTupleShown != null) {
                    var oldModel = actualTupleShown.Item1.DataContext as BalloonModel;
                    if (oldModel != null && newModel != null && oldModel.UniqueIgnoreKey == newModel.UniqueIgnoreKey)
                    {
                        return false;
                    }
                }
                #endregion
                #region Checking Equality in Queue
                // Scans a snapshot of the queue and refuses the balloon if any queued model shares
                // its ignore key.
                var size = _queueBalloons.Count;
                var queuedTuples = _queueBalloons.ToArray();
                for (int i = 0; i < size; i++) {
                    var onTheQueueTuple = queuedTuples[i];
                    if (onTheQueueTuple != null) {
                        if (newModel != null && onTheQueueTuple.Item1.DataContext != null) {                            
                            // Queued balloons whose DataContext is no BalloonModel are not compared.
                            var onTheQueueModel = onTheQueueTuple.Item1.DataContext as BalloonModel;

                            if (onTheQueueModel != null && onTheQueueModel.UniqueIgnoreKey == newModel.UniqueIgnoreKey) { 
                                return false;
                            }
                        }
                    }
                }
                #endregion
                _queueBalloons.Enqueue(newTuple);
            }
            //iniciálně schované, inicálně při prvním výkonu zviditelňováme á NASTAVÍME POKRAČOVÁNÍ 
            var timer = this.TimerNotifications;
            // Reading TimerNotifications above creates and starts the timer only on the first
            // call; later calls just return it, so a newly queued balloon is picked up on the next
            // tick.
            Static.Logger.Log(timer+" is initialized");
            return true;
        }

        #endregion

        #region Implementation
        
        /// <summary>
        /// Zpracování listu upozornění na PopupQueue
        /// </summary>
        /// <param name="timer"></param>
        private void DisplayScheduledNotifications(object timer) {
            // Runs on a thread-pool thread once per timer tick.
            if (!PauseNotifications)
            {
                if (_queueBalloons.Count > 0)
                {
                    // With WaitCounter at 2, the next two ticks only count down, and the third one
                    // asks again.
                    if (WaitCounter > 0) {
                        WaitCounter--;
                        return;
                    }

                    // IsPopupOpen is read on the UI thread, and the exchange then moves to a pool
                    // thread so that the 700 ms sleep does not block the UI.
                    Dispatcher dispatcher = Application.Current.Dispatcher;
                    dispatcher.BeginInvoke(new ThreadStart(delegate {
                        if (!Instance.IsPopupOpen)
                        {
                            ThreadPool.QueueUserWorkItem(new WaitCallback((param0) => {
                                //send request
                                string token = Guid.NewGuid().ToString();
                                // The token is stored with an empty value first because
                                // OnMessageReceived records an answer only for a token that is
                                // already present.
                                AwaitingMessages.TryAdd(token, string.Empty);

                                // Sends, for example, "App : Requesting **<token>"; receivers take
                                // the token from the text after "**".
                                Broadcast.SendToChannel(PopupRequest, string.Format("{0} : {1}", AppName,"Requesting **"+token));
                                
                                //wait for answer
                                Thread.Sleep(700);

                                // A Denied answer stored during the 700 ms sleep means another
                                // instance has a popup open, so this attempt ends without showing
                                // anything.
                                if (AwaitingMessages.ContainsKey(token) && 
                                        AwaitingMessages[token].Contains("Denied")) {
                                    //we set the waiting period for constant popups waving first. 
                                    var currentAnswer = AwaitingMessages[token];
                                    try {
                                        int queueSize = 0;
                                        // For the reply "Other (Queue.Count=2) : Denied
                                        // **<token>", i ends up just past the marker and j points
                                        // at ") ", giving "2", so WaitCounter becomes 2.
                                        var i = currentAnswer.IndexOf(queueSizeIndicator);
                                        var j = currentAnswer.IndexOf(") ");

                                        i = i + queueSizeIndicator.Length;
                                        string myQueueSizeString = currentAnswer.Substring(i, (j - i));
                                        int.TryParse(myQueueSizeString, out queueSize);
                                        if (queueSize > 0)
                                        {
                                            WaitCounter = queueSize;
                                        }
                                    } catch (Exception e) {
                                        Static.Logger.Log(e);    
                                    }
                                    //need to remove token     
                                    if (AwaitingMessages.ContainsKey(token))
                                    {
                                        // The token is removed whether or not parsing worked, and
                                        // the balloon stays queued for a later tick.
                                        AwaitingMessages.TryRemove(token, out _);
                                    }
                                    return;                            
                                }
                                
                                // A PopupWait message from another instance during the sleep may
                                // have set WaitCounter; in that case this attempt stops and the
                                // balloon stays queued.
                                if (WaitCounter > 0)
                                {
                                    return;
                                }
                                //send please wait while work
                                Broadcast.SendToChannel(PopupWait, string.Format("{0} : {1}",
                                    AppName,
                                    " Please Wait (" + 3 + ")"));


                                //porting to main thread here
                                Dispatcher dispatcherBg = Application.Current.Dispatcher;
                                // The dequeue and show happen on the UI thread; the count is
                                // checked again because the queue may have emptied since the tick.
                                dispatcherBg.BeginInvoke(new ThreadStart(delegate        {
                                    if (_queueBalloons.Count > 0)
                                    {
                                        var tupleShow = _queueBalloons.Dequeue();
                                        showBalloonTuple(tupleShow);
                                        if (AwaitingMessages.ContainsKey(token))
                                        {
                                            AwaitingMessages.TryRemove(token, out _);
                                        }                                        
                                    }
                                }));
                            }));
                        }
                    }));
                }
            }
        }

        private System.Threading.Timer TimerNotifications {
            get
            {
                if (_timer == null) {
                    // The timer fires at once and then every 1000 ms, until the setter stops and
                    // disposes it.
                    _timer = new System.Threading.Timer(this.DisplayScheduledNotifications);
                    _timer.Change(0, 1000);
                }
                return _timer;
            }
            set
            {
                if (_timer != null) {
                    // Change(-1, -1) stops further callbacks before the old timer is disposed.
                    _timer.Change(-1, -1);
                    _timer.Dispose();
                }
                _timer = value;
            }
        }

        private void showBalloonTuple(Tuple<UserControl, PopupAnimation, int> tuple) {
            // Recorded before showing so that Balloon's duplicate check sees it.
            actualTupleShown = tuple;
            // A time of zero or less is passed on as a null timeout rather than as a number of
            // milliseconds.
            if (tuple.Item3 <= 0) {
                Instance.ShowCustomBalloon(tuple.Item1, tuple.Item2, null);
            } else
            {
                Instance.ShowCustomBalloon(tuple.Item1, tuple.Item2, tuple.Item3);
            }            
        }

        public Queue<Tuple<UserControl, PopupAnimation, int>> Queue {
            get { return _queueBalloons; }
        }

        public IXDListener Listener
        {
            get {
                if (_listener == null) {
                    // Created on first access from the client's listeners and reused afterwards;
                    // Broadcast below follows the same pattern.
                    _listener = RegisterWithClient.GetIoStreamListener(Client.Listeners);
                }
                return _listener;
            }   
        }

        public IXDBroadcaster Broadcast
        {
            get
            {
                if (_broadcast == null) {
                    _broadcast = RegisterWithClient.GetIoStreamBroadcaster(Client.Broadcasters);
                }
                return _broadcast;
            }
        }

        protected void init() {
            //client add callback
            Listener.MessageReceived += new XDMessageHandler(OnMessageReceived);
            Listener.RegisterChannel(PopupRequest);
            Listener.RegisterChannel(PopupAnswer);
            Listener.RegisterChannel(PopupWait);
            
            // The "joined" message is sent before this instance registers on Status, and its text
            // starts with AppName, so the own-message filter would drop it in any case.
            Broadcast.SendToChannel(Status, 
                string.Format("{0} : joined", AppName + "NotificationScheduler"));
            Listener.RegisterChannel(Status);
        }

        private void OnMessageReceived(object sender, XDMessageEventArgs e) {
            var msg = e.DataGram.Message;
            // Messages from this application start with AppName, so this instance's own Requesting
            // and Denied messages, for example, stop here.
            if (msg.StartsWith(AppName)) {
                return;
            }
			
			
            // Handling moves to the UI thread, where IsPopupOpen and the queue are read; nothing
            // happens once the icon is disposed or the listener is no longer alive.
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(delegate {
                try {
                    if (IsDisposed || Listener == null || !Listener.IsAlive) {
                        return;
                    }

                    if (e.DataGram.Channel == PopupRequest
                        && msg.Contains("Requesting"))
                    {
                        // Only an instance with a popup open answers; silence lets the requester
                        // show its balloon after its 700 ms wait.
                        if (IsPopupOpen) {
                            var token = msg.Substring(e.DataGram.Message.IndexOf("**") + 2);
                            // Reports Queue.Count - 1, so 3 queued balloons give "(Queue.Count=2)
                            // ", which the requester parses into its WaitCounter.
                            var replyText = AppName + queueSizeIndicator + (Queue.Count-1) + ") ";
                            Broadcast.SendToChannel(PopupAnswer, 
                                string.Format("{0} : {1}", replyText,"Denied **"+token));
                        }
                    }
                    
                    if (e.DataGram.Channel == PopupAnswer) {
                        var token = msg.Substring(msg.IndexOf("**") + 2);
                        // Answers are stored only for tokens still awaited, so a reply that
                        // arrives after its token was removed is ignored.
                        if (msg.Contains("Denied") && AwaitingMessages.ContainsKey(token))  {
                            AwaitingMessages[token] = msg;
                        }
                    }
                    
                    if (e.DataGram.Channel == PopupWait)
                    {
                        // From "App : Please Wait (3)", the text between "Wait (" and the first
                        // ")" is "3", so WaitCounter becomes 3; a zero or unparsable value leaves
                        // it unchanged.
                        int waitCount = -1;
                        //Please Wait (30)
                        var i = msg.IndexOf("Wait (");
                        var j = msg.IndexOf(")");

                        i = i + "Wait (".Length;
                        string pleaseWaitString = msg.Substring(i, (j-i));
                        int.TryParse(pleaseWaitString, out waitCount);
                        if (waitCount > 0) {
                            WaitCounter = waitCount;
                        }                        
                    }
                } catch (MethodAccessException e1) {
                    Static.Logger.Log(e1);
                }
            }));
        }

        #endregion

        public override void CloseBalloon() {			
            // Clearing the current tuple lets a later balloon with the same key be queued again.
            // An override, so popups closing through TaskbarIcon.GetParentTaskbarIcon reach it too.
            this.actualTupleShown = null;
            base.CloseBalloon();
        }

        #region IDisposable

        /// <summary>
        /// Declared with new, so it runs only when called through a NotificationScheduler
        /// reference; it announces "dropped" on Status before the base icon is disposed.
        /// </summary>
        public new void Dispose() {
            Broadcast.SendToChannel(Status,
                string.Format("{0} : dropped", AppName + "NotificationScheduler"));
            base.Dispose();
        }
        #endregion
    }
}
