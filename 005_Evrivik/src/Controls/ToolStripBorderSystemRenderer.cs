using System.Windows.Forms;

namespace Evrivik.Controls
{
    /// <summary>The system tool strip renderer, with or without the tool strip's border.</summary>
    public class ToolStripBorderSystemRenderer : ToolStripSystemRenderer
    {
        /// <summary>A shared renderer that draws no border.</summary>
        public static readonly ToolStripBorderSystemRenderer NoBorderRenderer = new ToolStripBorderSystemRenderer(false);

        private readonly bool drawBorder;

        public ToolStripBorderSystemRenderer(bool drawBorder)
        {
            this.drawBorder = drawBorder;
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            if (drawBorder) base.OnRenderToolStripBorder(e);
        }
    }
}
