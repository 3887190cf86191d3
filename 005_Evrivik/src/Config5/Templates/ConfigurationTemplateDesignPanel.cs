using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// Базовый класс элементов конфигурационных шаблонов, позволяющих задавать расположение и размер элементов.
    /// </summary>
    public class ConfigurationTemplateDesignPanel : Panel
    {
        /// <summary>
        /// Also sets the width of the hit zone for resizing, but that zone is never narrower than 5
        /// pixels even when the border is thinner.
        /// </summary>
        private int borderWidth = 5;
        private Color borderColor = SystemColors.HotTrack;
        /// <summary>
        /// When true, mouse moves and resizes are ignored and the hover border is not drawn; the
        /// border still shows if ShowBorder is set.
        /// </summary>
        private bool displayMode = false;
        private bool showBorder = false;
        private bool mouseInControl = false;
        private bool isMoving = false;
        private bool isResizing = false;
        private ResizePosition resizePosition = ResizePosition.None;
        private ResizeDirection resizeDirection = ResizeDirection.None;
        /// <summary>
        /// Mouse position in client coordinates at the moment of pressing. It stays fixed for the
        /// whole drag, so every later offset is measured from it.
        /// </summary>
        private Point startPoint;
        private Size startSize;
        /// <summary>
        /// Size and location at the moment of pressing. They are kept apart from the start values,
        /// which get overwritten during a move, so that the finished event can tell whether
        /// anything really changed.
        /// </summary>
        private Size initSize;
        private bool wasSizeChanged;
        private Point startLocation;
        private Point initLocation;
        private bool wasLocationChanged;
        private bool textVisible = false;
        private HorizontalAlignment textAlign = HorizontalAlignment.Center;
        private TextImageRelation textImageRelation = TextImageRelation.Overlay;
        private Image image = null;
        private bool isDesignMode = false;

        /// <summary>
        /// Событие, возникающее после завершения операции перемещения / изменения размера элемента.
        /// </summary>
        public event EventHandler<MouseOperationFinishedEventArgs> MouseOperationFinished;

        /// <summary>
        /// Стиль рисования фона - скрыт.
        /// </summary>
        protected new ImageLayout BackgroundImageLayout
        {
            // Always reports None, and any value assigned is replaced by None, because OnPaint
            // places the image itself and a tiled or stretched background would clash with it.
            get { return ImageLayout.None; }
            set { base.BackgroundImageLayout = ImageLayout.None; }
        }

        /// <summary>
        /// Режим просмотра - если включен, то ограничивается активность мыши по изменению размера и положения элементов.
        /// </summary>
        public bool DisplayMode
        {
            get { return displayMode; }
            set { displayMode = value; }
        }

        /// <summary>
        /// Возвращает или задает расположение текста и изображения элемента.
        /// </summary>
        public TextImageRelation TextImageRelation
        {
            get { return textImageRelation; }
            set { textImageRelation = value; this.Invalidate(); }
        }

        /// <summary>
        /// Ширина рамки
        /// </summary>
        public int BorderWidth
        {
            get { return borderWidth; }
            set { borderWidth = value; this.Invalidate(); }
        }

        /// <summary>
        /// Цвет рамки
        /// </summary>
        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; this.Invalidate(); }
        }

        /// <summary>
        /// Возвращает или задает изображение элемента.
        /// </summary>
        public Image Image
        {
            get { return image; }
            set { image = value; this.Invalidate(); }
        }

        /// <summary>
        /// Возвращает или задает значение, определяющее отображать-ли рамку элемента всегда.
        /// </summary>
        public bool ShowBorder
        {
            get { return showBorder; }
            set
            {
                if (showBorder != value)
                {
                    showBorder = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Возвращает или задает значение, определяющее видимость текста элемента.
        /// </summary>
        public bool TextVisible
        {
            get { return textVisible; }
            set
            {
                if (textVisible != value)
                {
                    textVisible = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Возвращает или задает выравнивание текста элемента.
        /// </summary>
        public HorizontalAlignment TextAlign
        {
            get { return textAlign; }
            set
            {
                if (textAlign != value)
                {
                    textAlign = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Возвращает или задает значение, показывающее, что элемент находится в режима разработки
        /// </summary>
        public bool IsDesignMode
        {
            get { return isDesignMode; }
            set { isDesignMode = value; }
        }

        /// <summary>
        /// Формирует стиль отображения текста.
        /// </summary>
        protected TextFormatFlags TextFormatFlags
        {
            get
            {
                //Выравнивание текста по горизонтали/вертикали задает значение по умолчанию
                TextFormatFlags Result = TextFormatFlags.WordBreak | TextFormatFlags.NoPadding;
                switch (TextAlign)
                {
                    case HorizontalAlignment.Left:
                        Result |= TextFormatFlags.Default;
                        break;
                    case HorizontalAlignment.Right:
                        Result |= TextFormatFlags.Right;
                        break;
                    default:
                        Result |= TextFormatFlags.HorizontalCenter;
                        break;
                }
                // Vertical placement follows where the image sits relative to the text. With no
                // image, or with Overlay, the text is always centred vertically.
                if ((Image != null) && (TextImageRelation != TextImageRelation.Overlay))
                {
                    switch (TextImageRelation)
                    {
                        case TextImageRelation.ImageAboveText:
                            Result |= TextFormatFlags.Default;
                            break;
                        case TextImageRelation.ImageBeforeText:
                            Result |= TextFormatFlags.VerticalCenter;
                            break;
                        case TextImageRelation.TextAboveImage:
                            Result |= TextFormatFlags.Bottom;
                            break;
                        case TextImageRelation.TextBeforeImage:
                            // When the text comes first, it is pushed right so that it ends next
                            // to the image, which sits to its right.
                            Result |= TextFormatFlags.Right | TextFormatFlags.VerticalCenter;
                            break;
                    }
                }
                else Result |= TextFormatFlags.VerticalCenter;
                return Result;
            }
        }

        /// <summary>
        /// Возвращает внутреннюю область панели.
        /// </summary>
        /// <returns>Прямоугольник, ограничивающий рамку</returns>
        protected Rectangle InnerBounds
        {
            // The width and height here can be negative when the panel is smaller than twice the
            // border width. For example, a 6-pixel-wide panel with a 5-pixel border gives a width
            // of -4.
            get { return new Rectangle(BorderWidth, BorderWidth, this.Width - 2 * BorderWidth, this.Height - 2 * BorderWidth); }
        }

        /// <summary>
        /// Получает направление для изменения размера элемента шаблона
        /// </summary>
        /// <param name="X">Координата X</param>
        /// <param name="Y">Координата Y</param>
        /// <returns>Направление изменения размера</returns>
        private ResizeDirection GetResizeDirection(int X, int Y)
        {
            // The edge hit zone is at least 5 pixels wide. For example, with a 2-pixel border a
            // press at X=3 still counts as the left edge.
            int Margin = BorderWidth < 5 ? 5 : BorderWidth;
            if (X < Margin)
            {
                // The corner checks come before the side checks, so a point inside both edge zones
                // counts as a diagonal corner.
                if (Y < Margin)
                    return ResizeDirection.NWSE;
                else if (Y > this.Height - Margin)
                    return ResizeDirection.NESW;
                else return ResizeDirection.WE;
            }
            if (X > this.Width - Margin)
            {
                if (Y < Margin)
                    return ResizeDirection.NESW;
                else if (Y > this.Height - Margin)
                    return ResizeDirection.NWSE;
                else return ResizeDirection.WE;
            }
            if (Y < Margin)
                return ResizeDirection.NS;
            if (Y > this.Height - Margin)
                return ResizeDirection.NS;
            // Anything outside the edge zones means a move of the whole element. None is never
            // returned here, so a left click always starts either a move or a resize.
            return ResizeDirection.All;
        }

        /// <summary>
        /// Получает позицию для изменения размера элемента шаблона
        /// </summary>
        /// <param name="X">Координата X</param>
        /// <param name="Y">Координата Y</param>
        /// <returns>Позицию изменения размера</returns>
        private ResizePosition GetResizePosition(int X, int Y)
        {
            // This uses the same margin and the same checks as GetResizeDirection, so the cursor
            // shown always matches the operation that a press will start.
            int Margin = BorderWidth < 5 ? 5 : BorderWidth;
            if (X < Margin)
            {
                if (Y < Margin)
                    return ResizePosition.NW;
                else if (Y > this.Height - Margin)
                    return ResizePosition.SW;
                else return ResizePosition.W;
            }
            if (X > this.Width - Margin)
            {
                if (Y < Margin)
                    return ResizePosition.NE;
                else if (Y > this.Height - Margin)
                    return ResizePosition.SE;
                else return ResizePosition.E;
            }
            if (Y < Margin)
                return ResizePosition.N;
            if (Y > this.Height - Margin)
                return ResizePosition.S;
            return ResizePosition.Center;
        }

        /// <summary>
        /// Реализует метод вычисления размера текста.
        /// </summary>
        /// <param name="graphics">Задает графический интерфейс для измерения текста.</param>
        /// <returns>Размер текстовой области</returns>
        protected Size MeasureText(Graphics graphics)
        {
            if (TextVisible)
                return TextRenderer.MeasureText(graphics, this.Text, this.Font, InnerBounds.Size, TextFormatFlags);
            else return Size.Empty;
        }

        /// <summary>
        /// Создает событие, наступающее после завершения операции перемещения / изменения размера элемента.
        /// </summary>
        /// <param name="e">Аргументы события окончания перемещения / изменения размера элемента.</param>
        protected virtual void OnMouseOperationFinished(MouseOperationFinishedEventArgs e)
        {
            if (MouseOperationFinished != null)
                MouseOperationFinished(this, e);
        }

        /// <summary>
        /// Создает событие, наступающее во время нахождения указателя мыши в пределах элемента.
        /// </summary>
        /// <param name="e">Аргументы события, возникающие при входе указателя мыши в пределы элемента.</param>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // This flag is what makes the hover border appear in OnPaint.
            mouseInControl = true;
            if (!DisplayMode) this.Invalidate();
        }

        /// <summary>
        /// Создает событие, наступающее при выходе указателя мыши за пределы элемента.
        /// </summary>
        /// <param name="e">Аргументы события, возникающие при выходе указателя мыши за пределы элемента.</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            mouseInControl = false;
            if (!DisplayMode)
            {
                this.Cursor = Cursors.Default;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Создает событие, наступающее при нажатии кнопки мыши, когда указатель мыши находится в области элемента.
        /// </summary>
        /// <param name="e">Аргументы события, возникающие при нажатии кнопки мыши</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Right and middle clicks leave the drag state alone, so they never start a move or
            // resize.
            if (!DisplayMode && e.Button == MouseButtons.Left)
            {
                resizeDirection = GetResizeDirection(e.X, e.Y);
                resizePosition = GetResizePosition(e.X, e.Y);
                // Center means a move; any edge or corner means a resize. The two never happen
                // together.
                isMoving = resizePosition == ResizePosition.Center;
                isResizing = resizePosition != ResizePosition.None && !isMoving;
                if (isResizing || isMoving)
                {
                    startPoint = e.Location;
                    startLocation = this.Location;
                    startSize = this.Size;
                    // The init values stay fixed until the next press. The start location is
                    // updated on every move step.
                    initLocation = startLocation;
                    initSize = startSize;
                    wasLocationChanged = false;
                    wasSizeChanged = false;
                }
            }
        }

        /// <summary>
        /// Создает событие, наступающее при отпускании кнопки мыши, когда указатель мыши находится в области элемента.
        /// </summary>
        /// <param name="e">Аргументы события, возникающие при нажатии кнопки мыши</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // This fires for every left release, even when DisplayMode suppressed the press; the
            // stale change flags from the last press then go into the event args.
            if (e.Button == MouseButtons.Left)
            {
                //Флаг - был ли сдвиг или изменение размера
                bool wasChanged = wasLocationChanged || wasSizeChanged;
                // The event args are built before the state is cleared, because clearing the state
                // wipes the values they need.
                MouseOperationFinishedEventArgs ea = new MouseOperationFinishedEventArgs(isMoving && wasChanged, isResizing && wasChanged, resizePosition);
                isMoving = false;
                isResizing = false;
                resizePosition = ResizePosition.None;
                resizeDirection = ResizeDirection.None;
                // The event is raised only after the state has been reset, so a handler that reads
                // or changes the panel sees no drag in progress.
                OnMouseOperationFinished(ea);
            }
        }

        /// <summary>
        /// Создает событие, наступающее при перемещении указателя мыши, когда указатель находится в области элемента.
        /// </summary>
        /// <param name="e">Аргументы события, возникающие при движении указателя мыши</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (displayMode) return;
            //Изменение размера
            if (isResizing)
            {
                int NewWidth = this.Width;
                int NewHeight = this.Height;
                int NewTop = this.Top;
                int NewLeft = this.Left;
                //Для правой стороны
                if ((resizePosition == ResizePosition.NE) || (resizePosition == ResizePosition.E) || (resizePosition == ResizePosition.SE))
                    NewWidth = startSize.Width + (e.Location.X - startPoint.X);
                //Для левой стороны
                if ((resizePosition == ResizePosition.NW) || (resizePosition == ResizePosition.W) || (resizePosition == ResizePosition.SW))
                    NewWidth = NewWidth - (e.Location.X - startPoint.X);
                //Для нижней стороны 
                if ((resizePosition == ResizePosition.SW) || (resizePosition == ResizePosition.S) || (resizePosition == ResizePosition.SE))
                    NewHeight = startSize.Height + (e.Location.Y - startPoint.Y);
                //Для верхней стороны
                if ((resizePosition == ResizePosition.NW) || (resizePosition == ResizePosition.N) || (resizePosition == ResizePosition.NE))
                    NewHeight = NewHeight - (e.Location.Y - startPoint.Y);
                //Для верхней границы
                if ((resizePosition == ResizePosition.NW) || (resizePosition == ResizePosition.N) || (resizePosition == ResizePosition.NE))
                    NewTop = NewTop - startPoint.Y + e.Location.Y;
                //Для левой границы
                if ((resizePosition == ResizePosition.NW) || (resizePosition == ResizePosition.W) || (resizePosition == ResizePosition.SW))
                    NewLeft = NewLeft - startPoint.X + e.Location.X;
                // A width below 1 means the edge was dragged past the opposite side, so the
                // rectangle is flipped instead of collapsing. For example, a width of -9 becomes
                // 10, and the left edge moves 10 pixels further left.
                if (NewWidth < 1)
                {
                    NewLeft += NewWidth - 1;
                    NewWidth = 1 - NewWidth;
                }
                if (NewHeight < 1)
                {
                    NewTop += NewHeight - 1;
                    NewHeight = 1 - NewHeight;
                }
                this.SetBounds(NewLeft, NewTop, NewWidth, NewHeight);
                //Исходное значение
                startLocation = this.Location;
                wasLocationChanged |= startLocation != initLocation;
                // startSize stays the size at the press (the right and bottom edges are measured from it), so the
                // current size tells whether the size changed.
                wasSizeChanged |= this.Size != initSize;
                this.Invalidate();
            }
            else
            {
                if (isMoving)
                {
                    //Изменение расположения
                    int NewTop = this.Top;
                    int NewLeft = this.Left;
                    // The client coordinates move with the panel, so adding the offset to the last
                    // location (rather than the press-time location) keeps the element under the
                    // cursor.
                    NewTop = startLocation.Y + (e.Location.Y - startPoint.Y);
                    NewLeft = startLocation.X + (e.Location.X - startPoint.X);
                    this.SetBounds(NewLeft, NewTop, this.Width, this.Height);
                    //Исходное значение
                    startLocation = this.Location;
                    wasLocationChanged |= startLocation != initLocation;
                    wasSizeChanged |= startSize != initSize;
                }
                else
                {
                    //Направление изменения размера
                    switch (GetResizeDirection(e.X, e.Y))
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
        }

        /// <summary>
        /// Создает событие, наступающее при изменении текста.
        /// </summary>
        /// <param name="e">Аргументы события, возникающие при изменении текста</param>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // Changed text matters only when it is drawn, so a hidden label does not cause a
            // repaint.
            if (TextVisible) this.Invalidate();
        }

        /// <summary>
        /// Отображает элемент.
        /// </summary>
        /// <param name="e">Аргументы события, возникающие при перерисовке элемента</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            // The border always shows when ShowBorder is set. Otherwise it appears only while the
            // panel is editable and the mouse is over it or a drag is running.
            if (showBorder || (!displayMode && (mouseInControl || isResizing || isMoving)))
            {
                using (Pen pen = new Pen(BorderColor, BorderWidth))
                    graphics.DrawRectangle(pen, BorderWidth / 2, BorderWidth / 2, this.Width - BorderWidth, this.Height - BorderWidth);
            }
            Rectangle textBounds = InnerBounds;
            if (Image != null)
            {
                Rectangle innerBounds = InnerBounds;
                Size textSize = MeasureText(graphics);
                // The 4-pixel gap between the image and the text is counted once on each axis, so
                // the image and text together are centred as one block.
                Size totalSize = new Size(Image.Width + 4 + textSize.Width, Image.Height + 4 + textSize.Height);
                Point imageLocation = Point.Empty;
                switch (TextImageRelation)
                {
                    case TextImageRelation.ImageAboveText:
                        imageLocation.X = innerBounds.Left + (innerBounds.Width - Image.Width) / 2;
                        imageLocation.Y = innerBounds.Top + (innerBounds.Height - totalSize.Height) / 2;
                        textBounds.Y = imageLocation.Y + 4 + Image.Height;
                        // The height is taken relative to the panel origin rather than the inner
                        // top, so it can reach past the bottom border.
                        textBounds.Height = innerBounds.Height - textBounds.Y;
                        break;
                    case TextImageRelation.ImageBeforeText:
                        imageLocation.X = innerBounds.Left + (innerBounds.Width - totalSize.Width) / 2;
                        imageLocation.Y = innerBounds.Top + (innerBounds.Height - Image.Height) / 2;
                        textBounds.X = imageLocation.X + Image.Width + 4;
                        textBounds.Width = innerBounds.Width - textBounds.X;
                        break;
                    case TextImageRelation.TextAboveImage:
                        imageLocation.X = innerBounds.Left + (innerBounds.Width - Image.Width) / 2;
                        imageLocation.Y = innerBounds.Top + (innerBounds.Height - totalSize.Height) / 2 + textSize.Height + 4;
                        // This is clamped at 0 because a tall image in a short panel would
                        // otherwise give a negative text height.
                        textBounds.Height = Math.Max(0, imageLocation.Y - 4 - innerBounds.Top);
                        break;
                    case TextImageRelation.TextBeforeImage:
                        imageLocation.X = innerBounds.Left + (innerBounds.Width - totalSize.Width) / 2 + textSize.Width + 4;
                        imageLocation.Y = innerBounds.Top + (innerBounds.Height - Image.Height) / 2;
                        textBounds.Width = Math.Max(0, imageLocation.X - 4 - innerBounds.Left);
                        break;
                    default:
                        // In Overlay mode the image is centred and the text keeps the full inner
                        // area, drawn on top of the image.
                        imageLocation = new Point(innerBounds.Left + (innerBounds.Width - Image.Width) / 2, innerBounds.Top + (innerBounds.Height - Image.Height) / 2);
                        break;
                }
                graphics.DrawImage(Image, imageLocation);
            }
            if (TextVisible)
                TextRenderer.DrawText(graphics, this.Text, this.Font, textBounds, this.ForeColor, Color.Transparent, TextFormatFlags);
        }
    }

    public class ConfValueEventArgs : EventArgs
    {
        private ConfObject confObject;
        private ConfValue value;

        public ConfValueEventArgs(ConfObject confObject, ConfValue value)
        {
            this.confObject = confObject;
            this.value = value;
        }

        public ConfObject Object
        {
            get { return confObject; }
        }

        public ConfValue Value
        {
            get { return value; }
        }
    }
}
