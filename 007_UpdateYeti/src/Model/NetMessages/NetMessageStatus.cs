using System;
using System.Collections.Generic;
using System.Threading;
using static AlbeLix.Tools.Application.Static;
using UpdateYeti.Model.Delegates;

namespace UpdateYeti.Model.NetMessages
{
    /// <summary>
    /// Identified by reference: Equals is not overridden, so the manager's Contains checks treat
    /// two objects with the same text as different requests.
    /// </summary>
    public class NetMessageStatus
    {
        private readonly DateTime _creationDate;

        private readonly string _messageText;

        /// <summary>
        /// Die Zeit der Erstellung der Nachricht - also wann genau die Anfrage an den Server gesendet wurde
        /// </summary>
        public DateTime CreationDate
        {
            get { return _creationDate; }
        }

        /// <summary>
        /// Erstellt ein Statusobjekt für eine verschickte Anfrage mit der aktuellen Zeit
        /// </summary>
        public NetMessageStatus(string messageText)
        {
            _creationDate = DateTime.Now;
            _messageText = messageText;
        }

        public string MessageText
        {
            get { return _messageText; }
        }
    }

    /// <summary>
    /// A request enters WaitingList through Add. It leaves through ResponseReceived or
    /// ResponseFailed, which put it into FinishedList or FailedList and also into ProcessedList.
    /// Repeated calls with the same object never add it twice to any list.
    /// </summary>
    public static class NetMessageStatusManager
    {
        private static readonly List<NetMessageStatus> WaitingList = new List<NetMessageStatus>();

        private static readonly List<NetMessageStatus> FinishedList = new List<NetMessageStatus>();

        private static readonly List<NetMessageStatus> FailedList = new List<NetMessageStatus>();

        //gets invoked, when the number of open server requests changed
        internal static event NumberOfOpenServerRequestsChanged OpenRequestsChanged;

        private static void InvokeOpenRequestsChanged(int number)
        {
            // Copying the delegate first stops a handler that another thread removes between the
            // null check and the call from causing a NullReferenceException.
            var temp = OpenRequestsChanged;
            if (temp != null)
                temp(number);
        }

        //internal list of processed requests
        private static readonly List<NetMessageStatus> ProcessedList = new List<NetMessageStatus>();

        //gets invoked, when the number of all server requests counted during this session
        internal static event NumberOfOpenServerRequestsChanged SumOfRequestsChanged;

        internal static void InvokeSumOfRequestsChanged(int number)
        {
            var temp = SumOfRequestsChanged;
            if (temp != null)
                temp(number);
        }

        /// <summary>
        /// Lässt alle Listen von zuvor gestellten Anfragen wieder leer
        /// </summary>
        public static void ClearQueues()
        {
            // Up to four attempts, the first plus three retries 250 ms apart; the last failure is
            // logged and the loop ends.
            for (var i = 0; i <= 3; i++)
            {
                try
                {
                    WaitingList.Clear();
                    FinishedList.Clear();
                    FailedList.Clear();
                    ProcessedList.Clear();

                    break;
                }
                catch (Exception ex)
                {
                    if (i < 3)//3+1 - Initialversuch + 3 wiederholungen :D
                    {
                        Thread.Sleep(250);
                        //just go on with the loop
                    }
                    else
                    {
                        Logger.Log(ex);
                        break;
                    }
                }
            }
            // Both events fire after the loop whether or not clearing succeeded.
            InvokeOpenRequestsChanged(0);
            CalculateSumOfRequests();
        }

        /// <summary>
        /// Fügt einer Liste der auf Antwort wartenden Requests einen <seealso cref="NetMessageStatus"/>-Eintrag hinzu
        /// </summary>
        /// <param name="messageStatusObject">der Eintrag</param>
        public static void Add(NetMessageStatus messageStatusObject)
        {
            if (messageStatusObject == null) return;
            if (WaitingList.Contains(messageStatusObject)) return;
            WaitingList.Add(messageStatusObject);

            InvokeOpenRequestsChanged(WaitingList.Count);
            PrintStatistics();
            CalculateSumOfRequests();
        }

        private static void PrintStatistics()
        {
        }

        /// <summary>
        /// Verschiebt einen Request in den Erfolgsordner
        /// </summary>
        /// <param name="messageStatusObject">das zu verschiebende request-Statusobjekt</param>
        public static void ResponseReceived(NetMessageStatus messageStatusObject)
        {
            if (messageStatusObject == null) return;
            
            if (WaitingList.Contains(messageStatusObject))
            {
                WaitingList.Remove(messageStatusObject);
                InvokeOpenRequestsChanged(WaitingList.Count);
            }

            if (!FinishedList.Contains(messageStatusObject)) FinishedList.Add(messageStatusObject);

            PrintStatistics();

            // Adding to ProcessedList also raises the new sum; this method does not raise it
            // itself.
            ResponseProcessed(messageStatusObject);
        }

        /// <summary>
        /// Verschiebt einen Request in den Fehlschlagordner
        /// </summary>
        /// <param name="messageStatusObject">das zu verschiebende request-Statusobjekt</param>
        public static void ResponseFailed(NetMessageStatus messageStatusObject, Exception ex)
        {
            if (messageStatusObject == null) return;

            Logger.Log("Server Response failed:");
            Logger.Log("Exception: " + ex + " : " + ex.StackTrace);
            Logger.Log("Sent Message: " + messageStatusObject.MessageText);

            if (WaitingList.Contains(messageStatusObject))
            {
                WaitingList.Remove(messageStatusObject);
                InvokeOpenRequestsChanged(WaitingList.Count);
            }

            if (!FailedList.Contains(messageStatusObject))
            {
                FailedList.Add(messageStatusObject);
            }

            PrintStatistics();

            ResponseProcessed(messageStatusObject);
        }

        /// <summary>
        /// A request counts once: it is in WaitingList until answered and in ProcessedList
        /// afterwards. Example: 3 sent, 1 answered gives 2 + 1 = 3.
        /// </summary>
        private static void CalculateSumOfRequests()
        {
            InvokeSumOfRequestsChanged(WaitingList.Count + ProcessedList.Count);
        }

        /// <summary>
        /// Fügt einer Liste der verarbeiteten Hintergrundjobs einen Eintrag hinzu - wenn ein Hintergrundjob bearbeitet wurde, egal wie
        /// </summary>
        /// <param name="status">der Eintrag</param>
        public static void ResponseProcessed(NetMessageStatus status)
        {
            if (!ProcessedList.Contains(status))
            {
                ProcessedList.Add(status);
            }
            CalculateSumOfRequests();
        }
    }
}
