// Stand-in for XDMessaging (not served by the package registry), written from NotificationScheduler's
// calls only. A message is a file in a folder per channel under the temp folder; every listener of
// this machine that registered the channel picks it up through a FileSystemWatcher.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace XDMessaging
{
    public delegate void XDMessageHandler(object sender, XDMessageEventArgs e);

    /// <summary>
    /// One message and the channel it came on.
    /// </summary>
    public class DataGram
    {
        public DataGram(string channel, string message)
        {
            Channel = channel;
            Message = message;
        }

        public string Channel { get; private set; }

        public string Message { get; private set; }
    }

    /// <summary>
    /// Carries a received message to the MessageReceived handlers.
    /// </summary>
    public class XDMessageEventArgs : EventArgs
    {
        public XDMessageEventArgs(DataGram dataGram)
        {
            DataGram = dataGram;
        }

        public DataGram DataGram { get; private set; }
    }

    public interface IXDListener
    {
        event XDMessageHandler MessageReceived;

        bool IsAlive { get; }

        void RegisterChannel(string channel);
    }

    public interface IXDBroadcaster
    {
        void SendToChannel(string channel, string message);
    }

    /// <summary>
    /// Holds the folder under which its listeners and broadcasters keep one folder per channel.
    /// </summary>
    public class XDMessagingClient
    {
        public XDMessagingClient()
        {
            var folder = Path.Combine(Path.GetTempPath(), "XDMessaging");
            Listeners = new Listeners(folder);
            Broadcasters = new Broadcasters(folder);
        }

        public Listeners Listeners { get; private set; }

        public Broadcasters Broadcasters { get; private set; }
    }

    /// <summary>
    /// Where a client's listeners watch.
    /// </summary>
    public class Listeners
    {
        internal Listeners(string folder)
        {
            Folder = folder;
        }

        internal string Folder { get; private set; }
    }

    /// <summary>
    /// Where a client's broadcasters write.
    /// </summary>
    public class Broadcasters
    {
        internal Broadcasters(string folder)
        {
            Folder = folder;
        }

        internal string Folder { get; private set; }
    }

    /// <summary>
    /// Creates the listener and broadcaster of the file (IO stream) transport.
    /// </summary>
    public static class RegisterWithClient
    {
        public static IXDListener GetIoStreamListener(Listeners listeners)
        {
            return new IoStreamListener(listeners.Folder);
        }

        public static IXDBroadcaster GetIoStreamBroadcaster(Broadcasters broadcasters)
        {
            return new IoStreamBroadcaster(broadcasters.Folder);
        }
    }

    /// <summary>
    /// Raises MessageReceived for each message file that appears in a registered channel's folder.
    /// </summary>
    internal class IoStreamListener : IXDListener
    {
        private readonly string _folder;
        private readonly List<FileSystemWatcher> _watchers = new List<FileSystemWatcher>();

        public IoStreamListener(string folder)
        {
            _folder = folder;
        }

        public event XDMessageHandler MessageReceived;

        public bool IsAlive
        {
            get { return _watchers.All(watcher => watcher.EnableRaisingEvents); }
        }

        public void RegisterChannel(string channel)
        {
            var folder = Path.Combine(_folder, channel);
            Directory.CreateDirectory(folder);
            var watcher = new FileSystemWatcher(folder, "*.msg");
            // Broadcasters rename a finished file to .msg, so it is complete when seen.
            watcher.Renamed += (sender, e) => Receive(channel, e.FullPath);
            watcher.Created += (sender, e) => Receive(channel, e.FullPath);
            watcher.EnableRaisingEvents = true;
            _watchers.Add(watcher);
        }

        private void Receive(string channel, string path)
        {
            string message;
            try
            {
                message = File.ReadAllText(path);
            }
            catch (IOException)
            {
                // Removed by a broadcaster's clean-up before it could be read.
                return;
            }
            var handler = MessageReceived;
            if (handler != null) handler(this, new XDMessageEventArgs(new DataGram(channel, message)));
        }
    }

    /// <summary>
    /// Writes each message as a new file into the channel's folder and removes old messages there.
    /// </summary>
    internal class IoStreamBroadcaster : IXDBroadcaster
    {
        private static readonly TimeSpan MessageLifetime = TimeSpan.FromSeconds(30);
        private readonly string _folder;

        public IoStreamBroadcaster(string folder)
        {
            _folder = folder;
        }

        public void SendToChannel(string channel, string message)
        {
            var folder = Path.Combine(_folder, channel);
            Directory.CreateDirectory(folder);
            foreach (var old in new DirectoryInfo(folder).GetFiles("*.msg").Where(file => DateTime.UtcNow - file.LastWriteTimeUtc > MessageLifetime))
            {
                try
                {
                    old.Delete();
                }
                catch (IOException)
                {
                    // Still being read by a listener; a later message removes it.
                }
            }
            var name = Path.Combine(folder, DateTime.UtcNow.Ticks + "-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(name + ".tmp", message);
            File.Move(name + ".tmp", name + ".msg");
        }
    }
}
