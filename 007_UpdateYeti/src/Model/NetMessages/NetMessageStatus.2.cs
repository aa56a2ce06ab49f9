/*
 * Holds the text of one sent server message and the local time it was created, both fixed in the
 * constructor and read-only afterwards.
 */
using System;

namespace UpdateYeti.Model.NetMessages
{
    public class NetMessageStatus
    {
        private readonly DateTime _creationDate;
        private readonly string _messageText;
        public DateTime CreationDate => _creationDate;

        public NetMessageStatus(string messageText)
        {
            _creationDate = DateTime.Now;
            this._messageText = messageText;
        }

        public string MessageText => _messageText;
    }
}
