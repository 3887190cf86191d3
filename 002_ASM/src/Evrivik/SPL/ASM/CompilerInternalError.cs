/*
 * Defines an exception whose message always starts with a fixed internal compiler error prefix.
 */
namespace Evrivik.SPL.ASM
{
    public class CompilerInternalError : System.Exception
    {
        protected const string InternalErrorMsg = "Internal compiler error: ";

        public CompilerInternalError(string message)
            : base(InternalErrorMsg + message)
        {
        }

        /// <summary>
        /// The prefix is added before String.Format, so args fill only the placeholders in message.
        /// </summary>
        public CompilerInternalError(string message, params object[] args)
            : base(System.String.Format(InternalErrorMsg + message, args))
        {
        }
    }
}
