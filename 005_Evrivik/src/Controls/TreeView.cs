using System.ComponentModel;
using System.Windows.Forms;

namespace Evrivik.Controls
{
    /// <summary>A tree view that can select the node under the mouse on a right click too, before its context menu opens.</summary>
    public class TreeView : System.Windows.Forms.TreeView
    {
        private bool rightClickSelects = true;

        [DefaultValue(true)]
        public bool RightClickSelects
        {
            get { return rightClickSelects; }
            set { rightClickSelects = value; }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (rightClickSelects && e.Button == MouseButtons.Right)
            {
                TreeNode node = GetNodeAt(e.Location);
                if (node != null) SelectedNode = node;
            }
            base.OnMouseDown(e);
        }
    }
}
