/*
 * Marks a text-editor line in the icon-bar margin as a breakpoint, as the current line, or as
 * both, and draws the matching image for that state. Changing Type repaints only that line.
 * SetBreakpoint and SetCurrentLine move the mark between the single states and the combined state.
 * Clicks go to BookmarkClick subscribers, and their Result becomes the return value; with no
 * subscriber, the base bookmark handles the click.
 */
using System;
using System.Drawing;
using ICSharpCode.TextEditor;
using ICSharpCode.TextEditor.Document;
using System.Windows.Forms;

namespace K2config
{
	public class DebuggerMark : Bookmark
	{
		DebuggerMarkType type;

		/// <summary>
		/// A mark that is only the current line cannot be toggled, but the combined state can.
		/// </summary>
		public override bool CanToggle
		{
			get
			{
				return Type != DebuggerMarkType.CurrentLine;
			}
		}

		public override void Draw(IconBarMargin margin, Graphics g, Point p)
		{
			// Any Type value not listed here draws nothing.
			switch (Type)
			{
				case DebuggerMarkType.Breakpoint:
					g.DrawImageUnscaled(Properties.Resources.ImageDebugBreakpoint, p); 
					break;
				case DebuggerMarkType.CurrentLine:
					g.DrawImageUnscaled(Properties.Resources.ImageDebugCurrentLine, p);
					break;
				case DebuggerMarkType.BreakpointAndCurrentLine:
					g.DrawImageUnscaled(Properties.Resources.ImageDebugBreakpointCurrentLine, p);
					break;
			}
		}

		public event EventHandler<BookmarkMouseEventArgs> BookmarkClick;

		public override bool Click(Control parent, MouseEventArgs e)
		{
			// Result starts as true, so a handler that never sets it makes Click return true.
			if (BookmarkClick != null)
			{
				BookmarkMouseEventArgs args = new BookmarkMouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
				BookmarkClick(this, args);
				return args.Result;
			}
			else
				return base.Click(parent, e);
		}

		public DebuggerMarkType Type
		{
			get
			{
				return type;
			}
			set
			{
				// Assigning the same value does nothing. A change repaints just this line, and
				// only when the mark is attached to a document.
				if (type != value)
				{
					type = value;
					if (this.Document != null)
					{
						this.Document.RequestUpdate(new TextAreaUpdate(TextAreaUpdateType.SingleLine, this.LineNumber));
						this.Document.CommitUpdate();
					}
				}
			}
		}

		public bool SetBreakpoint(bool setOn)
		{
			// Only states that include the current line change here. From CurrentLine, true gives
			// BreakpointAndCurrentLine. From Breakpoint, false returns false and leaves the mark
			// as it is.
			if (setOn && Type == DebuggerMarkType.CurrentLine)
			{
				Type = DebuggerMarkType.BreakpointAndCurrentLine;
				return true;
			}
			else if (!setOn && Type == DebuggerMarkType.BreakpointAndCurrentLine)
			{
				Type = DebuggerMarkType.CurrentLine;
				return true;
			}
			else
				return false;
		}

		public bool SetCurrentLine(bool setOn)
		{
			if (setOn && Type == DebuggerMarkType.Breakpoint)
			{
				Type = DebuggerMarkType.BreakpointAndCurrentLine;
				return true;
			}
			else if (!setOn && Type == DebuggerMarkType.BreakpointAndCurrentLine)
			{
				Type = DebuggerMarkType.Breakpoint;
				return true;
			}
			else
				return false;
		}
	}
    
	public class BookmarkMouseEventArgs : MouseEventArgs
	{
        public BookmarkMouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta)
            : base(button, clicks, x, y, delta)
        { 
            result = true;
        }

		bool result;

		public bool Result
		{
			get
			{
				return result;
			}
			set
			{
				result = value;
			}
		}
	}
}
