using System;

namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// Defines the event arguments that are available when mouse operations
    /// such as changing a position or resizing a <see cref="ConfigurationTemplateGraphicControl"/>
    /// panel has finished.
    /// </summary>
    public class MouseOperationFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of <see cref="MouseOperationFinishedEventArgs"/>.
        /// </summary>
        /// <param name="isMoving">True if the <see cref="System.Drawing.Point"/> was changed.</param>
        /// <param name="isResizing">True if the <see cref="System.Drawing.Rectangle"/> was changed.</param>
        /// <param name="resizePosition">Defines what edge/corner the resizing operation was applied to.</param>
        public MouseOperationFinishedEventArgs(bool isMoving, bool isResizing, ResizePosition resizePosition)
        {
            // The flags are stored in readonly fields, so handlers only read the outcome of the
            // finished operation.
            this.mIsMoving = isMoving;
            this.mIsResizing = isResizing;
            this.mResizePosition = resizePosition;
        }
        /// <summary>
        /// Moving and resizing are separate flags; both may be set or neither.
        /// </summary>
        private readonly bool mIsMoving;
        private readonly bool mIsResizing;
        private readonly ResizePosition mResizePosition;

        /// <summary>
        /// True if the <see cref="System.Drawing.Point"/> was changed.
        /// </summary>
        public bool IsMoving
        {
            get
            {
                return mIsMoving;
            }
        }

        /// <summary>
        /// True if the <see cref="System.Drawing.Rectangle"/> was changed.
        /// </summary>
        public bool IsResizing
        {
            get
            {
                return mIsResizing;
            }
        }

        /// <summary>
        /// Defines what edge/corner the resizing operation was applied to.
        /// </summary>
        public ResizePosition ResizePosition
        {
            get
            {
                return mResizePosition;
            }
        }
    }
}
