/*
 * A modal dialog for editing an ordered list of external tool entries. The list box mirrors the
 * list, and the text boxes and checkbox edit the selected entry in place as the user types.
 * Assigning ExternalTools clears every control, then refills the list box in list order and
 * selects the first entry. Add, delete and move change the list and the list box together, so an
 * entry keeps the same index in both. The form writes edits straight into the entries and keeps no
 * copy of its own to restore when Cancel is pressed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace K2config
{
	/// <summary>
	/// Summary description for ExternalToolsForm.
	/// </summary>
	public class ExternalToolsForm : System.Windows.Forms.Form
	{
		ExternalToolsList	mExternalTools;
		/// <summary>
		/// True while the form itself fills the detail controls, so their change handlers return
		/// without writing the loaded values back into a tool.
		/// </summary>
		bool				mIsChanging;
		/// <summary>
		/// True while a title edit refreshes its list box row, so the selection handler does not
		/// reload the detail controls in the middle of typing.
		/// </summary>
		bool				mIsChangingSelection;

		internal ExternalToolsList ExternalTools
		{
			get
			{
				return mExternalTools;
			}
			set
			{
				// The comparison is by reference, so assigning the same list again does not reload
				// it. The old items are cleared before the new list is stored and shown.
				if (mExternalTools != value)
				{
					ClearAll();
					mExternalTools = value;
					UpdateAll();
				}
			}
		}

		#region Win Managed

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelMenuItems;
		private System.Windows.Forms.ListBox listboxMenuItems;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.Button buttonDelete;
		private System.Windows.Forms.Button buttonMoveUp;
		private System.Windows.Forms.Button buttonMoveDown;
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.TextBox textboxTitle;
		private System.Windows.Forms.TextBox textboxCommand;
		private System.Windows.Forms.TextBox textboxArguments;
		private System.Windows.Forms.TextBox textboxInitialDirectory;
		private System.Windows.Forms.Label labelCommand;
		private System.Windows.Forms.Label labelArguments;
		private System.Windows.Forms.Label labelInitialDirectory;
		private System.Windows.Forms.Button buttonBrowseCommand;
		private System.Windows.Forms.Button buttonBrowseDirectory;
		private System.Windows.Forms.CheckBox checkboxPromptForArguments;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.OpenFileDialog dialogOpenFile;
		private System.Windows.Forms.FolderBrowserDialog dialogBrowseFolder;

		public ExternalToolsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.listboxMenuItems.DisplayMember = "Title";

			// Limits the command browser to executables.
			this.dialogOpenFile.Filter = Evrivik.Utils.CreateDialogFilter(Strings.ExecutableFiles, "*.exe", true, true);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExternalToolsForm));
			this.labelMenuItems = new System.Windows.Forms.Label();
			this.listboxMenuItems = new System.Windows.Forms.ListBox();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.buttonMoveUp = new System.Windows.Forms.Button();
			this.buttonMoveDown = new System.Windows.Forms.Button();
			this.labelTitle = new System.Windows.Forms.Label();
			this.textboxTitle = new System.Windows.Forms.TextBox();
			this.textboxCommand = new System.Windows.Forms.TextBox();
			this.textboxArguments = new System.Windows.Forms.TextBox();
			this.textboxInitialDirectory = new System.Windows.Forms.TextBox();
			this.labelCommand = new System.Windows.Forms.Label();
			this.labelArguments = new System.Windows.Forms.Label();
			this.labelInitialDirectory = new System.Windows.Forms.Label();
			this.buttonBrowseCommand = new System.Windows.Forms.Button();
			this.buttonBrowseDirectory = new System.Windows.Forms.Button();
			this.checkboxPromptForArguments = new System.Windows.Forms.CheckBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.dialogOpenFile = new System.Windows.Forms.OpenFileDialog();
			this.dialogBrowseFolder = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// labelMenuItems
			// 
			resources.ApplyResources(this.labelMenuItems, "labelMenuItems");
			this.labelMenuItems.Name = "labelMenuItems";
			// 
			// listboxMenuItems
			// 
			this.listboxMenuItems.DisplayMember = "Title";
			this.listboxMenuItems.FormattingEnabled = true;
			resources.ApplyResources(this.listboxMenuItems, "listboxMenuItems");
			this.listboxMenuItems.Name = "listboxMenuItems";
			this.listboxMenuItems.SelectedIndexChanged += new System.EventHandler(this.listboxMenuItems_SelectedIndexChanged);
			// 
			// buttonAdd
			// 
			resources.ApplyResources(this.buttonAdd, "buttonAdd");
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.UseVisualStyleBackColor = true;
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// buttonDelete
			// 
			resources.ApplyResources(this.buttonDelete, "buttonDelete");
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.UseVisualStyleBackColor = true;
			this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
			// 
			// buttonMoveUp
			// 
			resources.ApplyResources(this.buttonMoveUp, "buttonMoveUp");
			this.buttonMoveUp.Name = "buttonMoveUp";
			this.buttonMoveUp.UseVisualStyleBackColor = true;
			this.buttonMoveUp.Click += new System.EventHandler(this.buttonMoveUp_Click);
			// 
			// buttonMoveDown
			// 
			resources.ApplyResources(this.buttonMoveDown, "buttonMoveDown");
			this.buttonMoveDown.Name = "buttonMoveDown";
			this.buttonMoveDown.UseVisualStyleBackColor = true;
			this.buttonMoveDown.Click += new System.EventHandler(this.buttonMoveDown_Click);
			// 
			// labelTitle
			// 
			resources.ApplyResources(this.labelTitle, "labelTitle");
			this.labelTitle.Name = "labelTitle";
			// 
			// textboxTitle
			// 
			resources.ApplyResources(this.textboxTitle, "textboxTitle");
			this.textboxTitle.Name = "textboxTitle";
			this.textboxTitle.TextChanged += new System.EventHandler(this.textboxTitle_TextChanged);
			// 
			// textboxCommand
			// 
			resources.ApplyResources(this.textboxCommand, "textboxCommand");
			this.textboxCommand.Name = "textboxCommand";
			this.textboxCommand.TextChanged += new System.EventHandler(this.textboxCommand_TextChanged);
			// 
			// textboxArguments
			// 
			resources.ApplyResources(this.textboxArguments, "textboxArguments");
			this.textboxArguments.Name = "textboxArguments";
			this.textboxArguments.TextChanged += new System.EventHandler(this.textboxArguments_TextChanged);
			// 
			// textboxInitialDirectory
			// 
			resources.ApplyResources(this.textboxInitialDirectory, "textboxInitialDirectory");
			this.textboxInitialDirectory.Name = "textboxInitialDirectory";
			this.textboxInitialDirectory.TextChanged += new System.EventHandler(this.textboxInitialDirectory_TextChanged);
			// 
			// labelCommand
			// 
			resources.ApplyResources(this.labelCommand, "labelCommand");
			this.labelCommand.Name = "labelCommand";
			// 
			// labelArguments
			// 
			resources.ApplyResources(this.labelArguments, "labelArguments");
			this.labelArguments.Name = "labelArguments";
			// 
			// labelInitialDirectory
			// 
			resources.ApplyResources(this.labelInitialDirectory, "labelInitialDirectory");
			this.labelInitialDirectory.Name = "labelInitialDirectory";
			// 
			// buttonBrowseCommand
			// 
			resources.ApplyResources(this.buttonBrowseCommand, "buttonBrowseCommand");
			this.buttonBrowseCommand.Name = "buttonBrowseCommand";
			this.buttonBrowseCommand.UseVisualStyleBackColor = true;
			this.buttonBrowseCommand.Click += new System.EventHandler(this.buttonBrowseCommand_Click);
			// 
			// buttonBrowseDirectory
			// 
			resources.ApplyResources(this.buttonBrowseDirectory, "buttonBrowseDirectory");
			this.buttonBrowseDirectory.Name = "buttonBrowseDirectory";
			this.buttonBrowseDirectory.UseVisualStyleBackColor = true;
			this.buttonBrowseDirectory.Click += new System.EventHandler(this.buttonBrowseDirectory_Click);
			// 
			// checkboxPromptForArguments
			// 
			resources.ApplyResources(this.checkboxPromptForArguments, "checkboxPromptForArguments");
			this.checkboxPromptForArguments.Name = "checkboxPromptForArguments";
			this.checkboxPromptForArguments.UseVisualStyleBackColor = true;
			this.checkboxPromptForArguments.CheckedChanged += new System.EventHandler(this.checkboxPromptForArguments_CheckedChanged);
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// dialogOpenFile
			// 
			resources.ApplyResources(this.dialogOpenFile, "dialogOpenFile");
			// 
			// dialogBrowseFolder
			// 
			this.dialogBrowseFolder.RootFolder = System.Environment.SpecialFolder.MyComputer;
			this.dialogBrowseFolder.ShowNewFolderButton = false;
			// 
			// ExternalToolsForm
			// 
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.checkboxPromptForArguments);
			this.Controls.Add(this.buttonBrowseDirectory);
			this.Controls.Add(this.buttonBrowseCommand);
			this.Controls.Add(this.labelInitialDirectory);
			this.Controls.Add(this.labelArguments);
			this.Controls.Add(this.labelCommand);
			this.Controls.Add(this.textboxInitialDirectory);
			this.Controls.Add(this.textboxArguments);
			this.Controls.Add(this.textboxCommand);
			this.Controls.Add(this.textboxTitle);
			this.Controls.Add(this.labelTitle);
			this.Controls.Add(this.buttonMoveDown);
			this.Controls.Add(this.buttonMoveUp);
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.listboxMenuItems);
			this.Controls.Add(this.labelMenuItems);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ExternalToolsForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#endregion

		private void ClearAll()
		{
			this.listboxMenuItems.Items.Clear();
			ClearDetails();
		}
		private void ClearDetails()
		{
			// Without this flag, blanking the fields would fire the change handlers.
			this.mIsChanging = true;
			try
			{
				this.textboxTitle.Text				= string.Empty;
				this.textboxCommand.Text			= string.Empty;
				this.textboxArguments.Text			= string.Empty;
				this.textboxInitialDirectory.Text	= string.Empty;
				this.checkboxPromptForArguments.Checked = false;
			}
			finally
			{
				this.mIsChanging = false;
			}
		}

		private void UpdateAll()
		{
			if (this.ExternalTools == null)
				return;

			// List box positions equal list indexes from here on, and delete and move rely on
			// that.
			for (int i=0; i<this.ExternalTools.Count; i++)
			{
				AddItem(this.ExternalTools[i]);
			}

			// Setting the selection raises SelectedIndexChanged, which fills the detail controls.
			if (this.ExternalTools.Count > 0)
				SelectItem(this.ExternalTools[0]);
		}
		private void AddItem(ExternalTool tool)
		{
			this.listboxMenuItems.Items.Add(tool);
		}
		private void SelectItem(ExternalTool tool)
		{
			this.listboxMenuItems.SelectedItem = tool;
		}

		private void CreateItem()
		{
			if (this.ExternalTools == null)
				return;

			ExternalTool tool = new ExternalTool();
			tool.Title = Strings.NewExternalToolItem;
			// The tool is appended to both the list and the list box, so its index matches in
			// each.
			this.ExternalTools.Add(tool);
			
			AddItem(tool);

			SelectItem(tool);

			// Focuses the title box so the placeholder title can be replaced at once.
			this.textboxTitle.Focus();
		}
		private void buttonAdd_Click(object sender, System.EventArgs e)
		{
			CreateItem();
		}

		private void listboxMenuItems_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.mIsChangingSelection)
				return;

			ExternalTool tool = this.listboxMenuItems.SelectedItem as ExternalTool;
			if (tool == null)
			{
				// With no selection, the fields are blanked.
				ClearDetails();
				return;
			}

			this.mIsChanging = true;
			try
			{
				this.textboxTitle.Text				= tool.Title;
				this.textboxCommand.Text			= tool.Command;
				this.textboxArguments.Text			= tool.Arguments;
				this.textboxInitialDirectory.Text	= tool.InitialDirectory;
				this.checkboxPromptForArguments.Checked = tool.PromptForArguments;
			}
			finally
			{
				this.mIsChanging = false;
			}
		}
		private void buttonDelete_Click(object sender, System.EventArgs e)
		{
			ExternalTool tool = this.listboxMenuItems.SelectedItem as ExternalTool;
			if (tool == null)
				return;

			// The index is taken before removal so that a neighbour can be selected. For example,
			// deleting index 2 of 3 leaves 2 items, so the index is clamped to 1. Deleting the
			// only item gives -1, and nothing is selected.
			int itemIndex = this.listboxMenuItems.SelectedIndex;

			this.listboxMenuItems.Items.Remove(tool);
			this.ExternalTools.Remove(tool);

			if (itemIndex > (this.listboxMenuItems.Items.Count-1))
				itemIndex = this.listboxMenuItems.Items.Count - 1;

			if (itemIndex >= 0)
				this.listboxMenuItems.SelectedIndex = itemIndex;
		}

		private void buttonMoveUp_Click(object sender, System.EventArgs e)
		{
			MoveItem(this.listboxMenuItems.SelectedIndex, -1);
		}

		private void buttonMoveDown_Click(object sender, System.EventArgs e)
		{
			MoveItem(this.listboxMenuItems.SelectedIndex, +1);
		}

		private void MoveItem(int ItemIndex, int Direction)
		{
			// The same index is used for both the list and the list box.
			if (ItemIndex < 0 || ItemIndex >= this.ExternalTools.Count)
				return;

			// Stops at the ends. Index 0 moving by -1, or the last index moving by +1, is ignored.
			if (ItemIndex+Direction < 0 || ItemIndex+Direction >= this.ExternalTools.Count)
				return;

			ExternalTool tool = this.ExternalTools[ItemIndex];

			// Removing then inserting at the shifted index swaps the tool with its neighbour. For
			// example, moving index 2 down puts it at 3 and the former item 3 at 2.
			this.ExternalTools.RemoveAt(ItemIndex);
			this.listboxMenuItems.Items.RemoveAt(ItemIndex);

			ItemIndex += Direction;

			this.ExternalTools.Insert(ItemIndex, tool);
			this.listboxMenuItems.Items.Insert(ItemIndex, tool);

			// Reselecting the moved tool raises SelectedIndexChanged, which reloads its details.
			this.listboxMenuItems.SelectedIndex = ItemIndex;
		}

		private ExternalTool SelectedExternalTool
		{
			get
			{
				return this.listboxMenuItems.SelectedItem as ExternalTool;
			}
		}

		private void textboxTitle_TextChanged(object sender, System.EventArgs e)
		{
			// Edits are ignored while the form is filling the fields or when no tool is selected.
			if (this.mIsChanging || this.SelectedExternalTool == null)
				return;

			this.SelectedExternalTool.Title = this.textboxTitle.Text;

			this.mIsChangingSelection = true;
			try
			{
				// Putting the same object back into its slot makes the list box redraw the row
				// with the new title.
				this.listboxMenuItems.Items[this.listboxMenuItems.SelectedIndex] 
					= this.listboxMenuItems.SelectedItem;
			}
			finally
			{
				this.mIsChangingSelection = false;
			}
		}

		private void textboxCommand_TextChanged(object sender, System.EventArgs e)
		{
			if (this.mIsChanging || this.SelectedExternalTool == null)
				return;

			this.SelectedExternalTool.Command = this.textboxCommand.Text;
		}

		private void textboxArguments_TextChanged(object sender, System.EventArgs e)
		{
			if (this.mIsChanging || this.SelectedExternalTool == null)
				return;

			this.SelectedExternalTool.Arguments = this.textboxArguments.Text;
		}

		private void textboxInitialDirectory_TextChanged(object sender, System.EventArgs e)
		{
			if (this.mIsChanging || this.SelectedExternalTool == null)
				return;

			this.SelectedExternalTool.InitialDirectory = this.textboxInitialDirectory.Text;
		}

		private void checkboxPromptForArguments_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.mIsChanging || this.SelectedExternalTool == null)
				return;

			this.SelectedExternalTool.PromptForArguments = this.checkboxPromptForArguments.Checked;
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult closes the modal form with OK.
			this.DialogResult = DialogResult.OK;
		}

		private void buttonBrowseCommand_Click(object sender, System.EventArgs e)
		{
			// The dialog starts from the current command. Setting the text box afterwards fires
			// its TextChanged handler, which stores the chosen path in the selected tool.
			this.dialogOpenFile.FileName = this.textboxCommand.Text;
			if (this.dialogOpenFile.ShowDialog(this) == DialogResult.OK)
			{
				this.textboxCommand.Text = this.dialogOpenFile.FileName;
			}
		}

		private void buttonBrowseDirectory_Click(object sender, System.EventArgs e)
		{
			// The folder browser starts from the current directory, and the chosen path reaches
			// the tool through the text box handler.
			this.dialogBrowseFolder.SelectedPath = this.textboxInitialDirectory.Text;
			if (this.dialogBrowseFolder.ShowDialog(this) == DialogResult.OK)
			{
				this.textboxInitialDirectory.Text = this.dialogBrowseFolder.SelectedPath;
			}
		}
	}
}
