#region using directives
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;
#endregion

namespace Evrivik.Classes
{
	public sealed class CsvWriter: IDisposable
	{
		#region static fields
		public static char DefaultDelimiter = ';';
		public static string DefaultNewLine = Environment.NewLine;
		#endregion

		#region fields
	  TextWriter writer;
	  char[] characters;

	  char delimiter = DefaultDelimiter;
	  string newline = DefaultNewLine;
		#endregion

		#region construction
		public CsvWriter(TextWriter writer) {
			UpdateCharacters();
			if (writer == null)
				throw new ArgumentNullException();
			this.writer = writer;
		}

		public CsvWriter(Stream stream) {
			UpdateCharacters();
			this.writer = new StreamWriter(stream);
		}

		public CsvWriter(string path) {
			UpdateCharacters();
			this.writer = new StreamWriter(new FileStream(path, FileMode.Create));
		}

		public CsvWriter(string path, bool append) {
			UpdateCharacters();
			this.writer = new StreamWriter(new FileStream(path,
				(append) ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.ReadWrite, FileShare.Read));
			// In append mode the position is moved to the end so new rows follow the existing
			// content instead of overwriting it from the start.
			if (append) (this.writer as StreamWriter).BaseStream.Position = (this.writer as StreamWriter).BaseStream.Length;
		}

		public CsvWriter(StringBuilder builder) {
			UpdateCharacters();
			this.writer = new StringWriter(builder);
		}
		#endregion

		#region properties
		public char 	 Delimiter {
			get {
				return delimiter;
			}
			set {
				delimiter = value;
				UpdateCharacters();
			}
		}

		public string NewLine {
			get {
		    return newline;
			}
			set {
				if (value == null) throw new ArgumentNullException();
				// Only one- or two-character newlines are accepted, because the special-character
				// set and the reader's line test look at no more than two characters.
				if (value.Length < 1 || value.Length > 2) throw new ArgumentException();        

        newline = value;
				UpdateCharacters();
      }
		}
		#endregion
		#region methods
		void UpdateCharacters() {
			// The special-character set is quote, delimiter, then the newline characters, so a
			// two-character newline gives four entries; it must be rebuilt whenever Delimiter or
			// NewLine changes.
			characters = new char[2 + NewLine.Length];
      characters[0] = '"';
			characters[1] = Delimiter;
			Array.Copy(NewLine.ToCharArray(), 0, characters, 2, NewLine.Length);
		}

		public void Write(params string[] data) {
			for (int i = 0; i < data.Length; i++) {
				// A field is quoted only when it contains a quote, the delimiter or a newline
				// character; embedded quotes are doubled, so a"b becomes "a""b".
				if (data[i].IndexOfAny(characters) >= 0) {
					writer.Write(String.Format("\"{0}\"", data[i].Replace("\"", "\"\"")));
				} else {
					writer.Write(data[i]);
				}
	
				if (i < data.Length - 1)
				  writer.Write(Delimiter);
				else
				  writer.Write(NewLine);
			}
			// Flushing after every row keeps the file current if the writer is never closed, at
			// the cost of one flush per call.
			writer.Flush();
		}

		public void Close() {
	    if (writer != null) {
				writer.Close();
				writer = null;
			}
		}
		#endregion
		#region IDisposable
		// this class implements the IDisposable interface to 
		// automate closing its internal resources should it
		// be used with the C#'s using keyword
		public void Dispose() {
			Close();
		}
		#endregion
	}

	public sealed class CsvReader: IDisposable
  {
		#region static fields
		public static char DefaultDelimiter = ';';
		public static string DefaultNewLine = Environment.NewLine;
		#endregion

		#region fields
	  TextReader reader;
	  bool eos;
	  bool eol;
	  int pos;
	  int length;
    char[] buffer = new char[8192];

	  char delimiter = DefaultDelimiter;
	  string newline = DefaultNewLine;
		#endregion

		#region construction
    public CsvReader(TextReader reader) {
	    if (reader == null)
				throw new ArgumentNullException();
			this.reader = reader;
    }

		public CsvReader(Stream stream) {
			this.reader = new StreamReader(stream);
		}

		public CsvReader(string path) {
			this.reader = new StreamReader(new FileStream(path, 
				FileMode.Open, FileAccess.Read, FileShare.Read));
		}

		public CsvReader(StringBuilder builder) {
			this.reader = new StringReader(builder.ToString());
		}
		#endregion

		#region properties
		public char Delimiter {
			get {
				return delimiter;
			}
			set {
				delimiter = value;
			}
		}

		public string NewLine {
			get {
		    return newline;
			}
			set {
				if (value == null) throw new ArgumentNullException();
				if (value.Length < 1 || value.Length > 2) throw new ArgumentException();        

        newline = value;
      }
		}
		#endregion
		#region methods
    // This function reads a full CSV line. Each call returns a new array
    // of items until the end of the CSV stream/file is reached
		public string[] Read() {
			ArrayList ret = new ArrayList();
			for(string item = ReadItem(); item != null; item = ReadItem())
				ret.Add(item);
			// An empty result is returned as null, not as an empty array, so callers loop until
			// null; a blank line ends with eol set and yields one empty item, not null.
			return (ret.Count > 0) ? (string[]) ret.ToArray(typeof(string)) : null;
    }

		string ReadItem()
		{
			// check if previous iteration reached the end 
			// of the current line; if so, simply reset
			// the flag and tell the caller that no item
			// is available
			if(eol)
			{
				eol = false;
				return null;
			}

			bool quoted = false;		// quoted item
			bool predata = true;		// about to read first data unit
			bool postdata = false;	// already read quoted data

			// buffer containing the item
			StringBuilder item = new StringBuilder();

			while(true)
			{
				char c = ReadChar(true);

				// At end of stream a trailing item with content is still returned; an empty
				// trailing item is dropped, and eos stays set, so every later call returns null.
				if(eos)
				{
					// if we have reached the end of the CSV source
					// but some items are still stranded somewhere
					// prior to reaching the delimiter/new line,
					// we ignore some conditions of the while loop;
					// this assumes a valid CSV source; for broken
					// sources, the returned value might be
					// unusual but it would not matter because the
					// source is broken after all
					if(item.Length > 0)
            return item.ToString();

					return null;
				}

	      // if we are in predata, postdata, or if data is unquoted 
				if(predata || postdata || !quoted)
				{
					// test if we are at the end of a data unit
					if(c == Delimiter)
					{
						return item.ToString();
					}

	        // test if we are at the end of the current line
					if((c == NewLine[0]) || (NewLine.Length > 1 && c == NewLine[1]))
					{
						// mark as the EOL so that the next call will
						// exit immediatly
						eol = true;

		        // test if this is a a two-character new line 
						// ("\r" is not a new line, only "\r\n" is)
						if(c == NewLine[0] && NewLine.Length > 1 && ReadChar(false) == NewLine[1])
							ReadChar(true);

						return item.ToString();
					}
				}
	      
				if(predata)
				{
					// trim blanks
					if(c == ' ') continue;
					// if quote found, flag and move on
					if(c == '\"')
					{
						quoted = true;
						predata = false;
					}
					else
					{
						// otherwise consider we have read the
						// first character of an unquoted string
						predata = false;
						item.Append(c);
					}
				}
	    
				else if(c == '\"' && quoted)
				{
					// A doubled quote inside a quoted item is read as one literal quote; a single
					// quote ends the quoted data.
					if(ReadChar(false) == '\"')
						item.Append(ReadChar(true));
				  
					else
						postdata = true;
				}	    

				else
				{
					item.Append(c);
				}
			}      
		}
    
		/// <summary>
		/// Peeking with eat false leaves pos unchanged. When the buffer is used up, peeking still
		/// refills it, so a later eating read returns the same character.
		/// </summary>
		char ReadChar(bool eat)
		{
			if(pos >= length)
			{
				// ReadBlock returns 0 only at end of input; the returned NUL is a sentinel that
				// callers must check eos for.
				length = reader.ReadBlock(buffer, 0, buffer.Length);
				if(length == 0) 
				{ 
					eos = true; 
					return (char) 0; 
				}
				pos = 0;
			}
			return eat ? buffer[pos++] : buffer[pos];
		}
	    
	  public void Close()
    {
			if(reader != null)
			{
				reader.Close();
				reader = null;
			}
		}
    #endregion
		#region IDisposable
		// this class implements the IDisposable interface to 
		// automate closing its internal resources should it
		// be used with the C#'s using keyword
		public void Dispose() {
			Close();
		}
		#endregion
  }
}
