/*
 * Holds an operation's outcome as a success flag and a message; a new instance starts as failed
 * with an empty message, so success must be set explicitly.
 */
using System;

namespace BackupUtility
{
    [Serializable]
    public class BackupResponseInfo
    {
        bool IsSuccessField;

        string MessageField;

        public bool IsSuccess
        {
            get { return IsSuccessField; }
            set { IsSuccessField = value; }
        }

        public string Message
        {
            get { return MessageField; }
            set { MessageField = value; }
        }

        public BackupResponseInfo()
        {
            this.Message = String.Empty;
            this.IsSuccess = false;
        }
    }
}
