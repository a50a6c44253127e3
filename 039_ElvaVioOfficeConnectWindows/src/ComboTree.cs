/*
 * A ComboBox whose own list is closed as soon as it opens and replaced by a ToolStripDropDown that
 * hosts a TreeView. The drop-down and tree are built once in the constructor and shared by every
 * handler. Tree selections flow into SelectedNode. Its setter mirrors the node into the box's item
 * list and raises SelectedNodeChanged. Dispose unhooks the three tree handlers before disposing
 * the drop-down.
 */
namespace ElvaVio.OfficeConnect.Windows
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// Drop-down list whose list is a tree: opening it shows <see cref="TreeView"/>, and the
    /// node chosen there becomes <see cref="SelectedNode"/>, whose text the box shows. The tree
    /// closes on selection unless <see cref="CloseTreeOnSelect"/> is false.
    /// </summary>
    public class ComboTree : ComboBox
    {
        private readonly ToolStripDropDown dropDown;
        private TreeNode selectedNode;

        public ComboTree()
        {
            // DropDownList stops typing in the box, so its text can only come from the chosen
            // node.
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            // The native list is closed right after it opens, so it gets the smallest height and
            // barely shows.
            this.DropDownHeight = 1;
            this.TreeView = new TreeView { BorderStyle = BorderStyle.None, HideSelection = false, Height = 200 };
            this.TreeView.AfterSelect += this.HandleTreeViewAfterSelect;
            this.TreeView.NodeMouseClick += this.HandleTreeViewNodeMouseClick;
            this.TreeView.KeyDown += this.HandleTreeViewKeyDown;

            // AutoSize is off so the host keeps the size OnDropDown gives it instead of sizing to
            // the tree.
            var host = new ToolStripControlHost(this.TreeView) { Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false };
            this.dropDown = new ToolStripDropDown { Padding = Padding.Empty, AutoSize = true };
            this.dropDown.Items.Add(host);
        }

        /// <summary>
        /// Raised when <see cref="SelectedNode"/> changes; data bindings to SelectedNode listen
        /// to it.
        /// </summary>
        public event EventHandler SelectedNodeChanged;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TreeView TreeView { get; }

        [DefaultValue(true)]
        public bool CloseTreeOnSelect { get; set; } = true;

        [Browsable(false)]
        public TreeNode SelectedNode
        {
            get => this.selectedNode;
            set
            {
                // Setting the same node again changes nothing and raises no event.
                if (this.selectedNode == value)
                {
                    return;
                }

                this.selectedNode = value;
                // Selecting the node in the tree raises AfterSelect, which sets this property
                // again. That nested call stops at the equality check because selectedNode was
                // already assigned above.
                if (value != null && this.TreeView.SelectedNode != value)
                {
                    this.TreeView.SelectedNode = value;
                }

                // The list holds at most one item, the node text, and index 0 makes the box show
                // it. A null node leaves the box empty.
                this.Items.Clear();
                if (value != null)
                {
                    this.Items.Add(value.Text);
                    this.SelectedIndex = 0;
                }

                this.SelectedNodeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnDropDown(EventArgs e)
        {
            base.OnDropDown(e);

            // The tree replaces the list of the box.
            this.BeginInvoke(new Action(() =>
            {
                // This runs after OnDropDown has returned and the native list has opened, so it
                // can be closed here.
                this.DroppedDown = false;
                var host = (ToolStripControlHost)this.dropDown.Items[0];
                // The tree is as wide as the box or DropDownWidth, whichever is larger. For a box
                // 150 wide with DropDownWidth 120, that is 150 by the tree's height, 200 unless
                // changed.
                host.Size = new System.Drawing.Size(Math.Max(this.Width, this.DropDownWidth), this.TreeView.Height);
                // The drop-down opens just below the box, at its left edge.
                this.dropDown.Show(this, 0, this.Height);
                this.TreeView.Focus();
            }));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.TreeView.AfterSelect -= this.HandleTreeViewAfterSelect;
                this.TreeView.NodeMouseClick -= this.HandleTreeViewNodeMouseClick;
                this.TreeView.KeyDown -= this.HandleTreeViewKeyDown;
                this.dropDown.Dispose();
            }

            base.Dispose(disposing);
        }

        private void HandleTreeViewAfterSelect(object sender, TreeViewEventArgs e)
        {
            this.SelectedNode = e.Node;
            // Selection with the keyboard closes the tree only on Enter.
            if (e.Action == TreeViewAction.ByMouse && this.CloseTreeOnSelect)
            {
                this.dropDown.Close();
            }
        }

        private void HandleTreeViewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
            {
                // Arrow keys already set SelectedNode through AfterSelect, so Escape closes the
                // tree but keeps the node last moved to.
                this.dropDown.Close();
                e.Handled = true;
            }
        }

        private void HandleTreeViewNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // A click on the node that is already selected raises no AfterSelect.
            if (e.Node == this.selectedNode && this.CloseTreeOnSelect && e.Button == MouseButtons.Left)
            {
                // Right clicks on the selected node and clicks with CloseTreeOnSelect off leave
                // the tree open.
                this.dropDown.Close();
            }
        }
    }
}
