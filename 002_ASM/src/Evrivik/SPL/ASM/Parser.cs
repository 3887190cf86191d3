/*
 * Turns SPL assembler source into the parser's public lists. ParseFile keeps one token ahead
 * through Next and hands each line to ParseLine, which takes an optional "name:" label and then
 * dispatches on the first word to the ACTION, ENDACTION, CONST, VALUE and STRING handlers, or, for
 * any other word, to AddInstruction. The open action sits in action from ACTION to ENDACTION, and
 * its instructions and labels attach to it. Operands that name a label not yet known wait in
 * labelReferences until EndAction fills in instruction indexes. An #include runs ParseFile again
 * on the named file, and the scanner, file name, current token and CurrentPath are saved and
 * restored around it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Texts = Evrivik.SPL.ASM.Strings;

namespace Evrivik.SPL.ASM
{
    /// <summary>
    /// Reads SPL assembler source (the syntax is in the README) into the actions, strings and values
    /// that the Compiler writes. Errors go to errors with their file, line and column; parsing goes on
    /// with the next line.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// The whole token must be one of the prefixes followed by 1 to 9 digits, in any case; for
        /// example "dp12" gives group 1 "dp" and group 2 "12". Nine digits at most means the
        /// largest index is 999999999, which is below uint.MaxValue, so uint.Parse in SetOperand
        /// cannot overflow. Group 1 is turned into a CompilerOperandType by Enum.Parse, ignoring
        /// case.
        /// </summary>
        private static readonly Regex RegisterPattern = new Regex(@"^(W|DP|CFG|STS|CTC|CNT|ALR)(\d{1,9})$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Collects every message of the run, including those from included files, each tagged with
        /// the fileName in effect when it was reported.
        /// </summary>
        public CompilerErrors errors = new CompilerErrors();
        /// <summary>Full names of the files read so far; a file is included once.</summary>
        public List<string> IncludedFiles = new List<string>();
        /// <summary>
        /// The folder searched first for an #include name. While an included file is parsed, it is
        /// that file's folder. When it is empty, Path.Combine leaves the name as given, so
        /// GetFullPath resolves it against the process's working directory.
        /// </summary>
        public string CurrentPath = String.Empty;
        /// <summary>
        /// Read as each action, instruction and string is created, so each object takes the
        /// settings in effect at that point of parsing.
        /// </summary>
        public CompilerOptions Options = CompilerOptions.Default;
        /// <summary>The string constants of the instructions; each is used by its index.</summary>
        public List<string> Strings = new List<string>();
        /// <summary>
        /// STRING records, which are identified by their id and not by a name; a repeated id is not
        /// checked here.
        /// </summary>
        public CompilerObjectList<CompilerString> CompStrings = new CompilerObjectList<CompilerString>();
        /// <summary>
        /// VALUE records. SetOperand also looks them up by name, so a value's name used as an
        /// operand becomes the CFG register of its id.
        /// </summary>
        public CompilerObjectList<CompilerValue> Values = new CompilerObjectList<CompilerValue>();
        /// <summary>
        /// Actions in source order; an action is put in this list by setting its Parent when ACTION
        /// is read, before its body is parsed.
        /// </summary>
        public CompilerObjectList<CompilerAction> Actions = new CompilerObjectList<CompilerAction>();

        /// <summary>
        /// CONST names live only here: SetOperand substitutes their value into operands, and they
        /// do not reach the public lists.
        /// </summary>
        private CompilerObjectList<CompilerConstant> constants = new CompilerObjectList<CompilerConstant>();
        /// <summary>
        /// Operands whose identifier was neither a register, a value nor a constant, paired with
        /// the token that named them. They hold 0 until EndAction looks the token up in the
        /// action's labels, which makes jumps to labels further down the action work.
        /// </summary>
        private List<KeyValuePair<CompilerOperand, Token>> labelReferences = new List<KeyValuePair<CompilerOperand, Token>>();
        /// <summary>
        /// The action between ACTION and ENDACTION; null outside one. Labels and instructions
        /// require it.
        /// </summary>
        private CompilerAction action;
        private Scanner scanner;
        private string fileName;
        /// <summary>
        /// The current token. Each handler leaves it on the first token it has not consumed.
        /// </summary>
        private Token t;

        public Parser(Scanner scanner)
        {
            this.scanner = scanner;
        }

        public void Parse()
        {
            // A file name the caller put first in IncludedFiles names the top file in messages.
            // Because it is in that list, an #include of the same full path is skipped.
            ParseFile(scanner, (IncludedFiles.Count > 0) ? IncludedFiles[0] : String.Empty);
            // Only reported here: the action is not passed to EndAction, so no END is added and
            // its label references are not filled in.
            if (action != null)
            {
                Error(action.Line, action.Col, Texts.Error_ActionNotEnded, action.Name);
            }
        }

        private void ParseFile(Scanner fileScanner, string file)
        {
            // Saving the outer scanner, file and token lets an #include in the middle of a line
            // return to the token after the file name, so the outer loop goes on from there.
            Scanner savedScanner = scanner;
            string savedFile = fileName;
            Token savedToken = t;
            scanner = fileScanner;
            fileName = file;
            // Primes t with the first token of the file.
            Next();
            while (t.Kind != TokenKind.EOF)
            {
                // A line holding only a line end (blank or comment-only) is not parsed.
                if (t.Kind != TokenKind.EOL)
                {
                    ParseLine();
                }
                // the rest of a line with an error is skipped
                while (!AtLineEnd)
                {
                    // After a good line t is already at the line end. After an error this discards
                    // whatever is left, so the next line starts clean.
                    Next();
                }
                if (t.Kind == TokenKind.EOL)
                {
                    // At EOF nothing is consumed, and the outer loop ends.
                    Next();
                }
            }
            // Restores the including file's state, so its line goes on where the #include left it.
            scanner = savedScanner;
            fileName = savedFile;
            t = savedToken;
        }

        private void Next()
        {
            t = scanner.Scan();
        }

        private bool AtLineEnd
        {
            get { return t.Kind == TokenKind.EOL || t.Kind == TokenKind.EOF; }
        }

        private void ParseLine()
        {
            // A line is either #include "file" or [label:] word operands.
            Token first = t;
            if (first.Kind == TokenKind.Directive)
            {
                Next();
                // #include is the only directive (in any case). Any other directive, or #include
                // without a quoted name, is a syntax error at the token after the directive.
                if (!String.Equals(first.Val, "#include", StringComparison.OrdinalIgnoreCase) || t.Kind != TokenKind.String)
                {
                    SyntaxError(t);
                    return;
                }
                Token name = t;
                // Advanced before Include so that ParseFile saves the token after the name as the
                // point to resume at.
                Next();
                Include(name);
                return;
            }
            // Any other line must start with a name.
            if (first.Kind != TokenKind.Ident)
            {
                SyntaxError(first);
                return;
            }
            Next();
            // A name followed by a colon is a label at the index the next instruction will get;
            // for "loop: ADD W1, W1, 1" the label holds the index of ADD.
            if (t.Kind == TokenKind.Colon)
            {
                DefineLabel(first);
                Next();
                // A label alone on its line marks whatever instruction comes next, even from a
                // later line.
                if (AtLineEnd)
                {
                    return;
                }
                first = t;
                Next();
                if (first.Kind != TokenKind.Ident)
                {
                    SyntaxError(first);
                    return;
                }
            }
            // Keywords match in any case; any other word is taken as a mnemonic.
            switch (first.Val.ToUpperInvariant())
            {
                case "ACTION":
                    StartAction(first);
                    break;
                case "ENDACTION":
                    // ENDACTION reads its operands only to catch malformed operand syntax; a
                    // well-formed list is read and not used.
                    if (ReadOperands() == null)
                    {
                        break;
                    }
                    // Checked after the operands, so a malformed ENDACTION outside an action gets
                    // the syntax error.
                    if (action == null)
                    {
                        Error(first.Line, first.Col, Texts.Error_OutsideAction, first.Val);
                        break;
                    }
                    EndAction(first);
                    break;
                case "CONST":
                    DefineConstant(first);
                    break;
                case "VALUE":
                    DefineValue(first);
                    break;
                case "STRING":
                    DefineString(first);
                    break;
                default:
                    AddInstruction(first);
                    break;
            }
        }

        /// <summary>Reads the comma-separated operands to the end of the line; null after a syntax error.</summary>
        private List<Token> ReadOperands()
        {
            // For example `W1, 5, "on"` gives three tokens, while `W1 5` is a syntax error at 5.
            List<Token> list = new List<Token>();
            while (!AtLineEnd)
            {
                // A comma is needed between operands but not before the first. A trailing comma
                // leaves t on the line end, which fails the kind check below.
                if (list.Count > 0)
                {
                    if (t.Kind != TokenKind.Comma)
                    {
                        SyntaxError(t);
                        return null;
                    }
                    Next();
                }
                if (t.Kind != TokenKind.Ident && t.Kind != TokenKind.Number && t.Kind != TokenKind.String)
                {
                    SyntaxError(t);
                    return null;
                }
                list.Add(t);
                Next();
            }
            return list;
        }

        private static bool Matches(List<Token> args, params TokenKind[] kinds)
        {
            // The count and each kind must match in order. ACTION main, 3 matches (Ident, Number),
            // while ACTION 3, main matches neither form.
            bool ok = args.Count == kinds.Length;
            for (int i = 0; ok && i < kinds.Length; i++)
            {
                ok = args[i].Kind == kinds[i];
            }
            return ok;
        }

        /// <summary>ACTION name, id[, event]</summary>
        private void StartAction(Token keyword)
        {
            List<Token> args = ReadOperands();
            if (args == null)
            {
                return;
            }
            // Two or three operands: name, id and an optional event index, both numbers.
            if (!Matches(args, TokenKind.Ident, TokenKind.Number) && !Matches(args, TokenKind.Ident, TokenKind.Number, TokenKind.Number))
            {
                SyntaxError(keyword);
                return;
            }
            // A second ACTION while one is open is reported, and the open one is closed with END
            // and its labels resolved, before the new one starts.
            if (action != null)
            {
                Error(keyword.Line, keyword.Col, Texts.Error_ActionNotEnded, action.Name);
                EndAction(keyword);
            }
            // Both numbers must be unsigned. A bad one is reported by Number, and the field
            // becomes 0 while the action is still created, so its body still parses.
            object id = Number(args[1], true);
            object eventIndex = (args.Count > 2) ? Number(args[2], true) : (uint)0;
            action = new CompilerAction(args[0].Val);
            action.Id = (id != null) ? (uint)id : 0;
            action.EventIndex = (eventIndex != null) ? (uint)eventIndex : 0;
            // The log settings are copied from the options in effect at this ACTION.
            action.LogDestination = Options.LogDestination;
            action.LogNumber = Options.LogNumber;
            action.LogSize = Options.LogSize;
            action.Line = keyword.Line;
            action.Col = keyword.Col;
            action.Parent = Actions;
        }

        /// <summary>Closes the action: adds END when the options say so and resolves its jumps.</summary>
        private void EndAction(Token keyword)
        {
            // END is appended before the labels are resolved, so a label right before ENDACTION
            // points at it. With three instructions, "done:" gets index 3, and END becomes
            // instruction 3.
            if (Options.GenerateEND)
            {
                NewInstruction(CompilerInstructionType.END, keyword);
            }
            // The list holds only references from this action, since it is cleared at each end,
            // and names are looked up only among this action's labels.
            foreach (KeyValuePair<CompilerOperand, Token> reference in labelReferences)
            {
                CompilerLabel label = action.Labels.Find(reference.Value.Val);
                if (label == null)
                {
                    Error(reference.Value.Line, reference.Value.Col, Texts.Error_UndefinedLabel, reference.Value.Val);
                }
                else
                {
                    // The operand keeps the UInt type SetOperand gave its placeholder and now
                    // holds the instruction index.
                    reference.Key.Value = label.Index;
                }
            }
            labelReferences.Clear();
            action.EndLine = keyword.Line;
            action.EndCol = keyword.Col;
            action = null;
        }

        private void DefineLabel(Token name)
        {
            if (action == null)
            {
                Error(name.Line, name.Col, Texts.Error_OutsideAction, name.Val);
                return;
            }
            // A name a constant, a value or a label of this action already has is reported, and
            // the first definition stays.
            if (IsNewName(name))
            {
                CompilerLabel label = new CompilerLabel(name.Val);
                // The number of instructions so far is the index of the next instruction, because
                // NewInstruction appends.
                label.Index = (uint)action.Instructions.Count;
                label.Line = name.Line;
                label.Col = name.Col;
                label.Parent = action.Labels;
            }
        }

        /// <summary>CONST name, number or "string"</summary>
        private void DefineConstant(Token keyword)
        {
            List<Token> args = ReadOperands();
            if (args == null)
            {
                return;
            }
            if (!Matches(args, TokenKind.Ident, TokenKind.Number) && !Matches(args, TokenKind.Ident, TokenKind.String))
            {
                SyntaxError(keyword);
                return;
            }
            // A string constant stays text here; it gets an index in Strings only when an
            // instruction uses it.
            object value = (args[1].Kind == TokenKind.String) ? args[1].Val : Number(args[1], false);
            // A bad number was already reported by Number; the constant is then not defined, so
            // its later uses become label references.
            if (value != null && IsNewName(args[0]))
            {
                CompilerConstant constant = new CompilerConstant(args[0].Val);
                constant.Value = value;
                constant.Parent = constants;
            }
        }

        /// <summary>VALUE name, id, number</summary>
        private void DefineValue(Token keyword)
        {
            List<Token> args = ReadOperands();
            if (args == null)
            {
                return;
            }
            if (!Matches(args, TokenKind.Ident, TokenKind.Number, TokenKind.Number))
            {
                SyntaxError(keyword);
                return;
            }
            object id = Number(args[1], true);
            // The id must be unsigned; the value may be uint, int or float, as Number reads it.
            object number = Number(args[2], false);
            if (id != null && number != null && IsNewName(args[0]))
            {
                CompilerValue value = new CompilerValue(args[0].Val);
                value.Id = (uint)id;
                value.Value = number;
                // The result type follows the parsed number: "VALUE speed, 4, 1.5" is Float, "-3"
                // is Int and "7" is UInt.
                value.ResultType = (number is int) ? CompilerResultType.Int : (number is float) ? CompilerResultType.Float : CompilerResultType.UInt;
                value.Line = keyword.Line;
                value.Col = keyword.Col;
                value.Parent = Values;
            }
        }

        /// <summary>STRING id, "text"</summary>
        private void DefineString(Token keyword)
        {
            List<Token> args = ReadOperands();
            if (args == null)
            {
                return;
            }
            if (!Matches(args, TokenKind.Number, TokenKind.String))
            {
                SyntaxError(keyword);
                return;
            }
            // Only the id is checked. The text is taken as the scanner gave it, with no escapes.
            object id = Number(args[0], true);
            if (id != null)
            {
                CompilerString str = new CompilerString(args[1].Val);
                str.Id = (uint)id;
                str.StringType = Options.StringType;
                str.Line = keyword.Line;
                str.Col = keyword.Col;
                str.Parent = CompStrings;
            }
        }

        /// <summary>MNEMONIC [dest[, src1[, src2]]]</summary>
        private void AddInstruction(Token mnemonic)
        {
            CompilerInstructionType type;
            // The mnemonic is checked first; after an unknown one, ParseFile skips the operands
            // unread.
            if (!Utils.StringToCompilerInstructionType(mnemonic.Val, out type))
            {
                Error(mnemonic.Line, mnemonic.Col, Texts.Error_UnknownMnemonic, mnemonic.Val);
                return;
            }
            List<Token> args = ReadOperands();
            if (args == null)
            {
                return;
            }
            // The error points at the fourth operand.
            if (args.Count > 3)
            {
                SyntaxError(args[3]);
                return;
            }
            // Checked after the operands, so a malformed line outside an action gets the syntax
            // error instead.
            if (action == null)
            {
                Error(mnemonic.Line, mnemonic.Col, Texts.Error_OutsideAction, mnemonic.Val);
                return;
            }
            CompilerInstruction instruction = NewInstruction(type, mnemonic);
            // Operands fill dest, then src1, then src2. Unused ones keep their defaults (type NO,
            // value 0).
            CompilerOperand[] operands = { instruction.Dest, instruction.Src1, instruction.Src2 };
            for (int i = 0; i < args.Count; i++)
            {
                SetOperand(operands[i], args[i]);
            }
        }

        private CompilerInstruction NewInstruction(CompilerInstructionType type, Token token)
        {
            CompilerInstruction instruction = new CompilerInstruction();
            instruction.InsType = type;
            // Result type and debug flag come from the options in effect at this line.
            instruction.ResultType = Options.ResultType;
            instruction.Debug = Options.Debug;
            instruction.Line = token.Line;
            instruction.Col = token.Col;
            // Appends to the open action's instructions, so the instruction's index is the
            // previous count. An open action is required here.
            instruction.Parent = action.Instructions;
            return instruction;
        }

        /// <summary>
        /// A register with its index; a number; a string (its index in Strings); a constant (its value);
        /// a value (the CFG register of its id); else a label of the action (its instruction index).
        /// </summary>
        private void SetOperand(CompilerOperand operand, Token token)
        {
            // Order of resolution: quoted string, number, register, value name, constant name, and
            // else a label reference.
            object constant;
            if (token.Kind == TokenKind.String)
            {
                constant = token.Val;
            }
            else if (token.Kind == TokenKind.Number)
            {
                // A bad number is reported and leaves constant null, so the operand keeps its
                // defaults.
                constant = Number(token, false);
            }
            else
            {
                Match register = RegisterPattern.Match(token.Val);
                CompilerConstant named = constants.Find(token.Val);
                CompilerValue value = Values.Find(token.Val);
                // A token shaped like a register is a register even when a constant or value bears
                // that name.
                if (register.Success || value != null)
                {
                    // A value name becomes the CFG register of its id; after "VALUE speed, 4,
                    // 1.5", the operand "speed" is CFG 4.
                    operand.Type = register.Success ? (CompilerOperandType)System.Enum.Parse(typeof(CompilerOperandType), register.Groups[1].Value, true) : CompilerOperandType.CFG;
                    operand.Value = register.Success ? uint.Parse(register.Groups[2].Value, CultureInfo.InvariantCulture) : value.Id;
                    return;
                }
                // An unknown name is taken for a label, possibly defined later in the action; its
                // placeholder 0 is filled in by EndAction, or reported there as undefined.
                if (named == null)
                {
                    labelReferences.Add(new KeyValuePair<CompilerOperand, Token>(operand, token));
                }
                constant = (named != null) ? named.Value : (uint)0;
            }
            if (constant is string)
            {
                // Equal texts share one index: using "ON" twice, directly or through a string
                // constant, gives index 0 both times if it came first.
                int index = Strings.IndexOf((string)constant);
                if (index < 0)
                {
                    index = Strings.Count;
                    Strings.Add((string)constant);
                }
                constant = (uint)index;
            }
            // Null only after a bad number.
            if (constant != null)
            {
                operand.Value = constant;
                // Type and result type follow the value's type; string indexes and label
                // placeholders are uint, so they are UInt.
                operand.Type = (constant is int) ? CompilerOperandType.Int : (constant is float) ? CompilerOperandType.Float : CompilerOperandType.UInt;
                operand.ResultType = (constant is int) ? CompilerResultType.Int : (constant is float) ? CompilerResultType.Float : CompilerResultType.UInt;
            }
        }

        private void Include(Token name)
        {
            string file = name.Val;
            // A name without an extension gets the include extension, so "io" is looked up as "io"
            // plus Compiler.IncludeFileExtension.
            if (Path.GetExtension(file).Length == 0)
            {
                file += Compiler.IncludeFileExtension;
            }
            // Search order: the including file's folder, then each include path of the options;
            // the first existing file wins.
            List<string> paths = new List<string>();
            paths.Add(CurrentPath);
            paths.AddRange(Options.IncludePaths);
            string found = paths.ConvertAll(p => Path.GetFullPath(Path.Combine(p, file))).Find(File.Exists);
            if (found == null)
            {
                Error(name.Line, name.Col, Texts.Error_IncludeNotFound, name.Val);
                return;
            }
            // A file already read (same full path, compared ordinally) is skipped without a
            // message, which also stops a file that includes itself.
            if (IncludedFiles.Exists(f => String.Equals(Path.GetFullPath(f), found)))
            {
                return;
            }
            // Added before parsing, so an include of this file from inside it, directly or through
            // another file, is skipped.
            IncludedFiles.Add(found);
            string savedPath = CurrentPath;
            // Includes inside this file are looked up beside it first.
            CurrentPath = Path.GetDirectoryName(found);
            using (FileStream stream = File.OpenRead(found))
            {
                // Messages from the included file carry its full path.
                ParseFile(new Scanner(stream), found);
            }
            CurrentPath = savedPath;
        }

        /// <summary>Reports a name that a constant, value or label of the action already has.</summary>
        private bool IsNewName(Token name)
        {
            // Constants, values and the labels of the open action share one set of names; labels
            // of different actions may repeat a name.
            if (constants.Find(name.Val) == null && Values.Find(name.Val) == null && (action == null || action.Labels.Find(name.Val) == null))
            {
                return true;
            }
            Error(name.Line, name.Col, Texts.Error_DuplicateName, name.Val);
            return false;
        }

        /// <summary>A number as uint, int (negative) or float (with a point or exponent); 0x is hex.</summary>
        private object Number(Token token, bool unsigned)
        {
            string s = token.Val;
            uint u;
            int i;
            float f;
            object n = null;
            // Hex is checked first, so "0x1E" is the uint 30, not a float with an exponent. A hex
            // number has no sign, and more than 8 digits overflows and fails.
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                n = uint.TryParse(s.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out u) ? (object)u : null;
            }
            else if (s.IndexOfAny(new char[] { '.', 'e', 'E' }) >= 0)
            {
                // A point or an exponent makes a float: "1.5" and "1e3" are floats, and "1.0" is a
                // float too.
                n = float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? (object)f : null;
            }
            else if (s.StartsWith("-"))
            {
                // Only a leading minus gives an int: "-7" is -7, and anything below int.MinValue
                // fails.
                n = int.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out i) ? (object)i : null;
            }
            else
            {
                // Everything else is unsigned; a leading plus is allowed, so "+5" is the uint 5.
                n = uint.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out u) ? (object)u : null;
            }
            // Where unsigned is asked (ids, events), an int or float is invalid even when it is
            // whole, such as "1.0" or "-0".
            if (n == null || (unsigned && !(n is uint)))
            {
                Error(token.Line, token.Col, Texts.Error_InvalidNumber, s);
                return null;
            }
            return n;
        }

        private void SyntaxError(Token token)
        {
            Error(token.Line, token.Col, Texts.Error_Syntax);
        }

        private void Error(int line, int col, string format, params object[] args)
        {
            // The message names the file being parsed at the moment of the call.
            errors.Error(fileName, line, col, String.Format(format, args));
        }
    }
}
