using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace K2config.Controls
{
	/// <summary>
	/// Unless in display mode, a left-button drag in the middle moves this panel and a drag in the
	/// border zone resizes it. The border is drawn while the panel is hovered or dragged, or
	/// whenever ShowBorder is set.
	/// </summary>
	public class ResizablePanel : System.Windows.Forms.Panel
	{
		#region member variables

		/// <summary>
		/// When true, dragging, the hover border and cursor changes are all switched off.
		/// </summary>
		private bool displayMode;

		private int borderWidth = 5;

		private System.Drawing.Color borderColor = SystemColors.HotTrack;

		private bool showBorder;

		private bool mouseInControl;

		private bool isMoving;

		private bool isResizing;

		private ResizePosition resizePosition;

		private ResizeDirection resizeDirection;

		private System.Drawing.Point startPoint;

		private System.Drawing.Size startSize;

		private System.Drawing.Point startLocation;

		private bool textVisible;

		private HorizontalAlignment textAlign = HorizontalAlignment.Center;

		private System.Drawing.Point backgroundImageLocation = new System.Drawing.Point(0, 0);

		private bool isDesignMode;

		private System.ComponentModel.IContainer components = null;

		#endregion

		#region constructors

		public ResizablePanel()
		{
			InitializeComponent();
		}

		#endregion

		#region public properties

		//NOTE: We don't support ImageLayout.Stretch or ImageLayout.Zoom because it's unclear how that would combine with resizing

		/// <summary>
		/// Image layout has to be set to <see cref="ImageLayout.None" /> for the preview to work properly.
		/// </summary>
		protected new ImageLayout BackgroundImageLayout
		{
			// Always reports None, and the setter stores None whatever value is passed.
			get
			{
				return ImageLayout.None;
			}
			set
			{
				base.BackgroundImageLayout = ImageLayout.None;
			}
		}

		public bool DisplayMode
		{
			get
			{
				return this.displayMode;
			}
			set
			{
				displayMode = value;
			}
		}

		/// <summary>
		/// Controls the location at which the background image is displayed withing the control boundaries. This is useful when the image is sliced/cropped to hide/show certain parts of the background image.
		/// </summary>
		public System.Drawing.Point BackgroundImageLocation
		{
			get
			{
				return this.backgroundImageLocation;
			}
			set
			{
				this.backgroundImageLocation = value;
				if(this.BackgroundImage != null)
				{
					this.Invalidate(); //redraw if background image location changes (i.e. there is a background image to draw!)
				}
			}
		}

		public int BorderWidth
		{
			get
			{
				return this.borderWidth;
			}
			set
			{
				this.borderWidth = value;
				this.Invalidate();
			}
		}

		public System.Drawing.Color BorderColor
		{
			get
			{
				return this.borderColor;
			}
			set
			{
				this.borderColor = value;
				this.Invalidate();
			}
		}

		public bool ShowBorder
		{
			get
			{
				return this.showBorder;
			}
			set
			{
				if(this.showBorder != value)
				{
					this.showBorder = value;
					this.Invalidate();
				}
			}
		}

		public bool TextVisible
		{
			get
			{
				return this.textVisible;
			}
			set
			{
				if(this.textVisible != value)
				{
					this.textVisible = value;
					this.Invalidate();
				}
			}
		}

		public HorizontalAlignment TextAlign
		{
			get
			{
				return this.textAlign;
			}
			set
			{
				if(this.textAlign != value)
				{
					this.textAlign = value;
					this.Invalidate();
				}
			}
		}

		public bool IsDesignMode
		{
			get
			{
				return this.isDesignMode;
			}
			set
			{
				this.isDesignMode = value;
			}
		}

		#endregion

		#region private and protected methods

		/// <summary>
		/// The hit zone is at least 5 px deep even when BorderWidth is smaller, and corners take
		/// precedence over edges. On a 100x50 panel with BorderWidth 2, point (3, 48) is the
		/// bottom-left corner and gives NESW.
		/// </summary>
		private ResizeDirection GetResizeDirection(int X, int Y)
		{
			int curWidth = this.BorderWidth;
			if(curWidth < 5)
				curWidth = 5;
			if(X < curWidth)
			{
				if(Y < curWidth)
					return ResizeDirection.NWSE;
				if(Y > this.Height - curWidth)
					return ResizeDirection.NESW;
				return ResizeDirection.WE;
			}
			if(X > this.Width - curWidth)
			{
				if(Y < curWidth)
					return ResizeDirection.NESW;
				if(Y > this.Height - curWidth)
					return ResizeDirection.NWSE;
				return ResizeDirection.WE;
			}
			if(Y < curWidth)
				return ResizeDirection.NS;
			if(Y > this.Height - curWidth)
				return ResizeDirection.NS;

			return ResizeDirection.All;
		}

		/// <summary>
		/// Uses the same zones as GetResizeDirection, so the hover cursor matches the edge a drag
		/// will move; change both together.
		/// </summary>
		private ResizePosition GetResizePosition(int X, int Y)
		{
			int curWidth = this.BorderWidth;
			if(curWidth < 5)
				curWidth = 5;
			if(X < curWidth)
			{
				if(Y < curWidth)
					return ResizePosition.NW;
				if(Y > this.Height - curWidth)
					return ResizePosition.SW;
				return ResizePosition.W;
			}
			if(X > this.Width - curWidth)
			{
				if(Y < curWidth)
					return ResizePosition.NE;
				if(Y > this.Height - curWidth)
					return ResizePosition.SE;
				return ResizePosition.E;
			}
			if(Y < curWidth)
				return ResizePosition.N;
			if(Y > this.Height - curWidth)
				return ResizePosition.S;

			return ResizePosition.Center;
		}

		#endregion

		#region overrides for Control mouse event handling

		protected override void OnMouseEnter(EventArgs e)
		{
			// focus and highlight of control etc. taken care of by base class
			base.OnMouseEnter (e);

			// Set before invalidating because OnPaint reads it to decide on the hover border.
			this.mouseInControl = true;

			if(!displayMode) //redraw on mouse enter only when not in display mode (i.e. on form)
			{
				this.Invalidate(); //last border needs to be erased, i.e. new border is drawn
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			// focus and highlight of control etc. taken care of by base class
			base.OnMouseLeave (e);

			this.mouseInControl = false;

			if(!displayMode) //redraw on mouse leave only when not in display mode (i.e. on form)
			{
				this.Cursor = Cursors.Default;
				this.Invalidate(); //last border needs to be erased, i.e. no new border will be drawn in its place
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
            // focus and highlight of control etc. taken care of by base class
			base.OnMouseDown(e);

			// designer is only interactive (i.e. for resizing/moving) when not displayed (i.e. on designer form)
			if(!this.displayMode)
			{
				// only interpret left mouse button
				if(e.Button == MouseButtons.Left)
				{
					this.resizeDirection = GetResizeDirection(e.X, e.Y);
					this.resizePosition = GetResizePosition(e.X, e.Y);
					// Every point is either Center, which moves, or an edge or corner, which
					// resizes.
					isMoving = (resizePosition == ResizePosition.Center);
					isResizing = (resizePosition != ResizePosition.None) && (resizePosition != ResizePosition.Center);

					// only process resizing by mouse drag when initiated at valid position
					if(isResizing || isMoving)
					{
						// keep track of where we start on the control, when we drag the mouse
						this.startPoint = e.Location;
						this.startLocation = this.Location;
						this.startSize = this.Size;
					}
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
            // focus and highlight of control etc. taken care of by base class
			base.OnMouseUp (e);

			// only interpret left mouse button
			if(e.Button == MouseButtons.Left)
			{
				// reset state for resizing/moving
				this.isMoving = false;
				// Runs even in display mode, so a drag never outlives the release of the left
				// button.
				this.isResizing = false;
				this.resizePosition = ResizePosition.None;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
            // focus and highlight of control etc. taken care of by base class
			base.OnMouseMove (e);

			// designer is only interactive (i.e. for resizing/moving) when not displayed (i.e. on designer form)
			if(this.displayMode)
				return;

			// Mouse coordinates are relative to the panel, which shifts when its left or top edge
			// is dragged. For those edges the offset from the grab point is applied to the current
			// bounds. Right and bottom edges keep the origin, so they add the offset to the size
			// at mouse down.
			if(isResizing)
			{
				// make local copies so nothing gets changed partially before this is finished
				// (partial changes would render only partially resized/moved controls)
				int w = this.Width;
				int h = this.Height;
				int t = this.Top;
				int l = this.Left;

				// resizing
				if((resizePosition == ResizePosition.NE) || (resizePosition == ResizePosition.E) || (resizePosition == ResizePosition.SE))
				{
					w = this.startSize.Width + (e.Location.X - this.startPoint.X);
				}
				if((resizePosition == ResizePosition.NW) || (resizePosition == ResizePosition.W) || (resizePosition == ResizePosition.SW))
				{
					// With Left 100, Width 80 and a grab at X 2, moving to X 7 gives Left 105 and
					// Width 75, after which the cursor is again at X 2.
					w -= e.Location.X - this.startPoint.X;
				}
				if((resizePosition == ResizePosition.SW) || (resizePosition == ResizePosition.S) || (resizePosition == ResizePosition.SE))
				{
					h = this.startSize.Height + (e.Location.Y - this.startPoint.Y);
				}
				if((resizePosition == ResizePosition.NW) || (resizePosition == ResizePosition.N) || (resizePosition == ResizePosition.NE))
				{
					h -= e.Location.Y - this.startPoint.Y;
				}
				if((resizePosition == ResizePosition.NW) || (resizePosition == ResizePosition.N) || (resizePosition == ResizePosition.NE))
				{
					t = t - this.startPoint.Y + e.Location.Y;
				}
				if((resizePosition == ResizePosition.NW) || (resizePosition == ResizePosition.W) || (resizePosition == ResizePosition.SW))
				{
					l = l - this.startPoint.X + e.Location.X;
				}
				// A width below 1 is folded back: w = -3 moves the left edge 4 px further left and
				// gives width 4.
				if(w < 1)
				{
					// since we're not allowing too small values, we have to adjust the starting point for dragging, if necessary
					l += (w - 1);
					w = 1 - w;
				}
				// Same folding for height, shifting the top by h - 1.
				if(h < 1)
				{
					// since we're not allowing too small values, we have to adjust the starting point for dragging, if necessary
					t += (h - 1);
					h = 1 - h;
				}

				// calculate result size and location
				this.SetBounds(l, t, w, h);

				//since resizing continues as the mouse moves, we need to update the start location (i.e. start for subsequent drag events)
				this.startLocation = this.Location;

				// redraw changes
				this.Invalidate();
			}
			else if(isMoving)
			{
				// make local copies so nothing gets changed partially before this is finished
				// (partial changes would render only partially resized/moved controls)
				int t = this.Top;
				int l = this.Left;

				// moving
				t = this.startLocation.Y + (e.Location.Y - this.startPoint.Y);
				// The start location is replaced after each move and the offset is panel-relative,
				// so the grab point stays under the cursor. With Left 100 grabbed at X 10, the
				// mouse at X 15 gives Left 105.
				l = this.startLocation.X + (e.Location.X - this.startPoint.X);

				// calculate result size and location
				this.SetBounds(l, t, this.Width, this.Height);

				//since moving continues as the mouse moves, we need to update the start position (i.e. start for subsequent drag events)
				this.startLocation = this.Location;
			}
			else
			{
				// With no drag in progress, the cursor shows what a press at this point would do.
				switch(this.GetResizeDirection(e.X, e.Y))
				{
					case ResizeDirection.NS:
						this.Cursor = Cursors.SizeNS;
						break;
					case ResizeDirection.WE:
						this.Cursor = Cursors.SizeWE;
						break;
					case ResizeDirection.NESW:
						this.Cursor = Cursors.SizeNESW;
						break;
					case ResizeDirection.NWSE:
						this.Cursor = Cursors.SizeNWSE;
						break;
					case ResizeDirection.All:
						this.Cursor = Cursors.SizeAll;
						break;
					default:
						this.Cursor = Cursors.Default;
						break;
				}
			}
		}

		#endregion

		#region overrides for Panel painting

		protected override void OnPaint(PaintEventArgs e)
		{
			System.Drawing.Graphics graphics = e.Graphics;

			// Always drawn when ShowBorder is set; otherwise only outside display mode while
			// hovered or dragged.
			if(this.ShowBorder || ((!this.displayMode) && (this.mouseInControl || this.isResizing || this.isMoving)))
			{
				using(System.Drawing.Pen borderPen = new System.Drawing.Pen(this.BorderColor, this.BorderWidth))
				{
					// The pen strokes on the centre of the line, so insetting by half the width
					// keeps it inside. Width 6 on a 100 px panel strokes at x 3 and 97, covering
					// 0–6 and 94–100.
					graphics.DrawRectangle(borderPen, this.BorderWidth/2, this.BorderWidth/2, this.Width - BorderWidth, this.Height - BorderWidth);
				}
			}

			// draw text
			if(this.TextVisible == true)
			{
				TextFormatFlags aligment;
				// TextFormatFlags.Default has no horizontal flag, which lays text out
				// left-aligned.
				switch(this.TextAlign)
				{
					case System.Windows.Forms.HorizontalAlignment.Left:
						aligment = System.Windows.Forms.TextFormatFlags.Default;
						break;
					case System.Windows.Forms.HorizontalAlignment.Right:
						aligment = System.Windows.Forms.TextFormatFlags.Right;
						break;
					default:
						aligment = System.Windows.Forms.TextFormatFlags.HorizontalCenter;
						break;
				}
				// Text is laid out inside the border: BorderWidth 5 on a 100x40 panel gives a
				// 90x30 box at (5, 5).
				System.Windows.Forms.TextRenderer.DrawText(graphics, 
					this.Text, 
					this.Font, 
					new Rectangle(this.BorderWidth, this.BorderWidth, this.Width - 2*this.BorderWidth, this.Height - 2*this.BorderWidth), 
					this.ForeColor,
					System.Drawing.Color.Transparent,
					System.Windows.Forms.TextFormatFlags.VerticalCenter | System.Windows.Forms.TextFormatFlags.WordBreak | System.Windows.Forms.TextFormatFlags.NoPadding | aligment);
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);

			// We have to repaint the control to (re-) draw the text:
			if(this.TextVisible == true)
			{
				this.Invalidate();
			}
		}

		#endregion

		#region Clean up any resources being used.

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#endregion

        #region Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ResizablePanel
            // 
            this.Name = "ResizablePanel";
            this.Size = new System.Drawing.Size(157, 150);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
