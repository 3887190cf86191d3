using System.IO;

namespace Evrivik.SPL.ASM
{
    public enum TokenKind
    {
        EOF,
        EOL,
        Ident,
        Number,
        String,
        Directive,
        Comma,
        Colon,
        Invalid
    }

    /// <summary>A token of the source with its line and column, both counted from 1.</summary>
    public class Token
    {
        public TokenKind Kind;
        public string Val = string.Empty;
        public int Line;
        public int Col;
    }

    /// <summary>
    /// Splits SPL assembler source into tokens: names, numbers, quoted strings, #directives, commas,
    /// colons and line ends. A ';' starts a comment to the end of the line. The stream is left open.
    /// </summary>
    public class Scanner
    {
        private string text;
        private int pos;
        private int line = 1;
        private int lineStart;

        public Scanner(Stream s)
        {
            using (StreamReader reader = new StreamReader(s, System.Text.Encoding.UTF8, true, 4096, true))
            {
                text = reader.ReadToEnd();
            }
        }

        public Token Scan()
        {
            while (pos < text.Length && (text[pos] == ' ' || text[pos] == '\t' || text[pos] == '\r'))
            {
                pos++;
            }
            if (pos < text.Length && text[pos] == ';')
            {
                while (pos < text.Length && text[pos] != '\n')
                {
                    pos++;
                }
            }
            Token t = new Token();
            t.Line = line;
            t.Col = pos - lineStart + 1;
            if (pos >= text.Length)
            {
                t.Kind = TokenKind.EOF;
                return t;
            }
            int start = pos;
            char c = text[pos++];
            if (c == '\n')
            {
                t.Kind = TokenKind.EOL;
                line++;
                lineStart = pos;
                return t;
            }
            if (c == '"')
            {
                // A string ends at the next quote on the same line; there are no escapes.
                int end = text.IndexOfAny(new char[] { '"', '\n' }, pos);
                if (end < 0 || text[end] != '"')
                {
                    t.Kind = TokenKind.Invalid;
                    pos = (end < 0) ? text.Length : end;
                    return t;
                }
                t.Kind = TokenKind.String;
                t.Val = text.Substring(pos, end - pos);
                pos = end + 1;
                return t;
            }
            if (char.IsLetter(c) || c == '_' || c == '#')
            {
                t.Kind = (c == '#') ? TokenKind.Directive : TokenKind.Ident;
                while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_'))
                {
                    pos++;
                }
            }
            else if (char.IsDigit(c) || c == '-' || c == '+' || c == '.')
            {
                // Digits, letters (hex, exponent), points and the sign of an exponent.
                t.Kind = TokenKind.Number;
                while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '.'
                    || ((text[pos] == '-' || text[pos] == '+') && (text[pos - 1] == 'e' || text[pos - 1] == 'E'))))
                {
                    pos++;
                }
            }
            else
            {
                t.Kind = (c == ',') ? TokenKind.Comma : (c == ':') ? TokenKind.Colon : TokenKind.Invalid;
            }
            t.Val = text.Substring(start, pos - start);
            return t;
        }
    }
}
