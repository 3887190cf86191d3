/*
 * A list of messages with a lookup by Guid and one format string shared by every Message's
 * FormattedText.
 */
using System;
using System.Collections.Generic;

namespace Evrivik.Classes
{
    public class MessageList : List<Message>
    {
        public static string MessageFormat
        {
            get { return messageFormat; }
            set
            {
                // Null is rejected, but an empty string is allowed and makes FormattedText return
                // the plain text.
                if (value == null)
                    throw new ArgumentNullException("MessageFormat can not be null");
                messageFormat = value;
            }
        }

        public Message FindGuid(Guid guid)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Guid == guid)
                {
                    return this[i];
                }
            }
            return null;
        }

        public MessageList()
            : base()
        {
        }

        private static string messageFormat = "-- line {0} col {1}: {2}";
    }
}
