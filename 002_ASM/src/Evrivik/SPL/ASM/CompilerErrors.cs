using Evrivik.Classes;

namespace Evrivik.SPL.ASM
{
    /// <summary>
    /// The messages of a compilation, each with its file, line and column; the parser reports its errors here.
    /// </summary>
    public class CompilerErrors
    {
        private MessageList messages = new MessageList();
        private int errorCount;

        public int ErrorCount
        {
            get { return errorCount; }
        }

        public MessageList Messages
        {
            get { return messages; }
        }

        public void Error(string filename, int line, int col, string text)
        {
            Message message = new Message(MessageType.Error, text);
            message.Filename = filename;
            message.Line = line;
            message.Col = col;
            messages.Add(message);
            errorCount++;
        }
    }
}
