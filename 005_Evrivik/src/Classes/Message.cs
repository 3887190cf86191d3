/*
 * Describes one message with a type, text and an optional file, line and column, plus a Guid of
 * its own and a SourceGuid. Each new message draws a fresh Guid. The copy constructor takes the
 * source's Guid, so MessageList.FindGuid finds the copy under the same id.
 */
using System;

namespace Evrivik.Classes
{
    public class Message
    {
        public Message(MessageType type)
        {
            this.type = type;
        }
        
        public Message(MessageType type,
            string text)
        {
            this.type = type;
            this.text = text;
        }

        public Message(Message message)
        {
            // Field initialisers have already drawn a new Guid; it is overwritten here so the copy
            // keeps the original's identity.
            this.guid = message.Guid;
            this.type = message.Type;
            this.filename = message.Filename;
            this.line = message.Line;
            this.col = message.Col;
            this.text = message.Text;
            this.sourceGuid = message.SourceGuid;
        }

        public Guid Guid
        {
            get { return guid; }
        }

        public MessageType Type
        {
            get { return type; }
        }

        public string Filename
        {
            get
            {
                // A null set through the setter reads back as an empty string.
                if (filename == null)
                    return string.Empty;
                else
                    return filename;
            }
            set { filename = value; }
        }

        public int Line
        {
            get { return line; }
            set { line = value; }
        }

        public int Col
        {
            get { return col; }
            set { col = value; }
        }

        public string Text
        {
            get
            {
                if (text == null)
                    return string.Empty;
                else
                    return text;
            }
            set { text = value; }
        }

        public string FormattedText
        {
            get
            {
                if ((Line >= 0) && (Col >= 0) && (MessageList.MessageFormat.Length > 0))
                {
                    return string.Format(MessageList.MessageFormat, Line, Col, Text);
                }
                return Text;
            }
        }

        public Guid SourceGuid
        {
            get { return sourceGuid; }
            set { sourceGuid = value; }
        }

        private MessageType type;

        private Guid guid = Guid.NewGuid();

        private string filename = string.Empty;

        private int line = -1;

        private int col = -1;

        private string text = string.Empty;

        private Guid sourceGuid = new Guid("00000000-0000-0000-0000-000000000000");
    }
}
