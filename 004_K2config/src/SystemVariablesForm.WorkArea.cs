/*
 * Shows timestamped variable records from a binary buffer in a read-only grid, with the buffer
 * coming from a file, a saved dock layout, or a read over the current connection.
 * ParseSystemVariables cuts the buffer into fixed 22-byte records and looks each record's ID up in
 * a shared enum for its caption, icon, colors and value format, then re-sorts the grid. It keeps
 * the parsed buffer in systemVariables: SaveAs writes it out, and EraseActionCompleted cuts one
 * record from it after the device confirms a delete. Connection callbacks are queued onto the
 * form's thread with BeginInvoke and run only while the form has a handle. Dock settings store the
 * connection GUID, file name, sort column and order, and column widths, and LoadSettings reads
 * them back in the same sections.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using WeifenLuo.WinFormsUI.Docking;
using Evrivik.Classes;
using Evrivik.Controls;
using Evrivik.Conversion;
using Evrivik.Protocols;
using Enum = Evrivik.Classes.Enum;

namespace K2config
{
    public partial class SystemVariablesForm:BaseForm,ISaveableForm,IDeviceSaveableForm
    {
        #region Fields

		/// <summary>
		/// Size of one record: 4-byte time, 2-byte variable ID and 16-byte value, the layout
		/// ParseSystemVariables reads. EraseActionCompleted steps through the buffer by this
		/// amount.
		/// </summary>
		private const int RECORD_LENGTH = 22;
		/// <summary>
		/// Default form text captured after InitializeComponent; UpdateCaption falls back to it
		/// when the form is neither connected nor showing a file.
		/// </summary>
		private string caption = String.Empty;
		private Connection connection = null;
		/// <summary>
		/// Kept apart from connection so the GUID can be restored from dock settings and persisted
		/// while no live Connection is set.
		/// </summary>
		private Guid connectionGuid;
		/// <summary>
		/// Raw buffer from the last parse; null until the first parse. SaveAs writes it and
		/// EraseActionCompleted replaces it with a copy that lacks the erased record.
		/// </summary>
		private BinaryBuffer systemVariables;

		// Dockin settings
		protected const string DockSettingsParamFileName = "FileName";

		// Save to file
		private string filename = String.Empty;

		// Save to device
		private string deviceFileName = String.Empty;

		// Invoker
		private delegate void SystemVariablesInvoker(BinaryBuffer Buffer);

		#endregion

		#region Constructors

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public SystemVariablesForm()
        {

            // Must run before caption is read, because the resources it applies set Text;
            // UpdateControls afterwards may overwrite Text through UpdateCaption.
            InitializeComponent();

			// Save the default caption.
			this.caption = this.Text;

			// Update controls.
			UpdateControls();
        }

		#endregion

		#region Public methods

		/// <summary>
		/// Load system variables from file.
		/// </summary>
		/// <param name="filename">Filename of the trace file.</param>
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void LoadFile(string filename)
        {

            // Parsing happens before FileName is assigned, so if it throws, the exception
            // propagates and FileName keeps its old value.
            OpenFromBinary(new BinaryBuffer(filename));

            FileName = filename;
        }

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public void OpenFromBinary(BinaryBuffer buffer)
		{

			// The given buffer becomes systemVariables, so a later Save writes exactly these
			// bytes.
			ParseSystemVariables(buffer);
		}

		#endregion

		#region Properties

		/// <summary>
		/// The current connection
		/// </summary>
		public Connection Connection
        {

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return this.connection; }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set
            {

                // Assigning the same reference does nothing. Events come off the old connection
                // before the field changes and go onto the new one afterwards. Setting null leaves
                // the old GUID in place, so it is still persisted.
                if (this.connection != value)
                {
					// Cancel previous connection events.
					RemoveConnectionEvents();

					// Save connection.
					this.connection = value;

					// Setup connection events
					AddConnectionEvents();

					// Optionaly save connection guid (for dock settings)
					if (this.connection != null)
                        ConnectionGuid = this.connection.Guid;

                    // React on the new connection.
                    UpdateControls();
				}
            }
        }

		public Guid ConnectionGuid
        {

			[MethodImplAttribute(MethodImplOptions.NoInlining)]
            get
            {

				return this.connectionGuid;
            }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set
            {

                this.connectionGuid = value;
            }
        }

		/// <summary>
		/// Get access right for the connected device
		/// </summary>
		private ConnectionAccessRight AccessRight
        {

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get
            {

                // Looked up from ActiveConnectionsForm on every read rather than cached, so
                // UpdateControls always sees the current right.
                return ActiveConnectionsForm.Instance.GetAccessRight(Connection);
            }
        }

		#endregion
		
		#region Management

		// Update controls.
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		private void UpdateControls()
        {

            // Availability to erase one system variable
            bool isAvailableOne = Globals.HasDeleteSystemVariable
                && this.AccessRight.HasDeleteSystemVariable;

            // Visibility needs both the global flag and the connection's access right, while
            // Enabled needs only a connected state; a visible button stays greyed out while
            // disconnected.
            this.buttonDeleteOneVariable.Visible = isAvailableOne;
            this.buttonDeleteOneVariable.Enabled = this.Connection != null
                && this.Connection.State == ConnectionState.Connected;

            // The separator hides with the delete button so the toolbar does not start with a bare
            // separator before Refresh.
            this.separatorRefresh.Visible = isAvailableOne;

            // Availability to refresh
            this.buttonRefresh.Enabled = this.Connection != null
                && this.Connection.State == ConnectionState.Connected;
		
			// Update caption.
			UpdateCaption();
        }

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		private void UpdateCaption()
		{
			// Order of precedence: connected gives the caption plus the connection text; otherwise
			// the stored file name as a full path; otherwise the default caption.
			if (this.Connection != null && this.Connection.State == ConnectionState.Connected)
			{
				// Form is connected.
				this.Text = String.Format(Strings.FormTextWithConnection, this.caption, this.Connection.Text);
			}
			else
			{
				// Form is not connected.
				if (!string.IsNullOrEmpty(this.FileName))
					this.Text = this.FileName;
				else
					this.Text = caption;
			}
		}

		/// <summary>
		/// Add connection events
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		private void AddConnectionEvents()
        {

            // Subscribes to the same two events that RemoveConnectionEvents detaches, keeping both
            // lists in step.
            if (this.connection != null)
            {

                this.connection.StateChanged += new
                    ConnectionStateChangedEventHandler(this.ConnectionStateChangedEvent);

                this.connection.AccessRightChanged += new
                    EventHandler(this.ConnectionAccessRightChangedEvent);
            }
        }

		/// <summary>
		/// Remove connection events
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		private void RemoveConnectionEvents()
        {

            if (this.connection != null)
            {

                // A fresh delegate still detaches the earlier handler, because delegates compare
                // equal when target and method match.
                this.connection.StateChanged -= new
                    ConnectionStateChangedEventHandler(this.ConnectionStateChangedEvent);

                this.connection.AccessRightChanged -= new
                    EventHandler(this.ConnectionAccessRightChangedEvent);
            }
        }

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		private void SetCellColors(DataGridViewCell cell, EnumValue value)
		{
			// Color.Empty means the enum value defines no color, so the cell keeps the grid's
			// default style.
			if (value.ForeColor != Color.Empty)
				cell.Style.ForeColor = value.ForeColor;
			if (value.BackColor != Color.Empty)
				cell.Style.BackColor = value.BackColor;
		}

		/// <summary>
		/// Returns resource from Globals.EnumList.Enums
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		private Enum GetSystemVariablesEnum()
		{
			// Get enums.
			Enum refEnum = Globals.EnumList.GetByName("EVRIVIKContent");
			// Fallback chain: the first enum name, then the second, then Enum.Empty, so callers
			// never get null.
			if (refEnum == null)
			{
				refEnum = Globals.EnumList.GetByName("AtsdSynchro");
				if (refEnum == null)
					refEnum = Enum.Empty;
			}
			return refEnum;
		}

		/// <summary>
		/// Parse system variables.
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		protected void ParseSystemVariables(BinaryBuffer Buffer)
		{
			// Save internal buffer.
			this.systemVariables = Buffer;

			// Get enums.
			Enum refEnum = GetSystemVariablesEnum();

			// Clear current data
			gridData.Rows.Clear();

			// Add each variable
			for (long i = 0; i < Buffer.Size; )
			{
				// Check available space.
				if (i + 4 > Buffer.Size)
					break;

				// Read event time.
				DateTime time = Evrivik.Utils.EvrivikTimeToDateTime(Buffer.GetUInt32(i));
				// Each pass reads 4 + 2 + 16 = 22 bytes. Before every read a check stops the loop,
				// so a trailing partial record produces no row.
				i += 4;

				// Check available space.
				if (i + 2 > Buffer.Size)
					break;

				// Read variable ID.
				int variableId = Buffer.GetUInt16(i);
				i += 2;

				// Check available space.
				if (i + 16 > Buffer.Size)
					break;

				// Example: a 50-byte buffer gives rows for offsets 0 and 22. At offset 44 the time
				// and ID are read, but 50 + 16 exceeds 50, so the loop ends with two rows.
				byte[] valueBlock = Buffer.GetBlock(i, 16);

				// Go to the next variable.
				i += 16;

				// Get current enum value.
				EnumValue value = refEnum.Values[variableId];

				// Add row to the grid.
				DataGridViewRow row = new DataGridViewRow();
				// The boxed int ID is how EraseActionCompleted and ActionDeleteSelectedVariables
				// find a row's variable, so other code must keep Tag an int.
				row.Tag = variableId; // Save variable ID.

				// Date of change
				DataGridViewTextBoxCell cell = new DataGridViewTextBoxCell();
				// All four cells of a row take the same enum colors, so the whole row is colored.
				SetCellColors(cell, value);
				cell.Value = time;
				row.Cells.Add(cell);

				// Variable image
				DataGridViewImageCell imageCell = new DataGridViewImageCell();
				SetCellColors(imageCell, value);
				// The icon comes from the shared image list by the enum value's IconId.
				imageCell.Value = Globals.ImlData.GetImage(value.IconId);
				row.Cells.Add(imageCell);

				// Variable name
				cell = new DataGridViewTextBoxCell();
				SetCellColors(cell, value);
				cell.Value = value.Caption;
				row.Cells.Add(cell);

				// Variable value
				cell = new DataGridViewTextBoxCell();
				SetCellColors(cell, value);
				// The 16 raw bytes are rendered according to the enum value's Data description,
				// read as little-endian.
				cell.Value = Formats.FormatBinary(value.Data, valueBlock, EndianBitConverter.Little);
				row.Cells.Add(cell);

				// Add row to the grid.
				this.gridData.Rows.Add(row);
			}

			// Sort the grid
			if (this.gridData.SortedColumn != null)
				this.gridData.Sort(this.gridData.SortedColumn, this.gridData.SortOrder == SortOrder.Descending ? ListSortDirection.Descending : ListSortDirection.Ascending);
			else
				this.gridData.Sort(this.columnDateTime, ListSortDirection.Descending);
		}

		/// <summary>
		/// Is inserted when connection.StateChanged event is fired.
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		private void ConnectionStateChangedEvent(object sender, ConnectionEventArgs e)
        {

            // BeginInvoke needs a window handle, so events that arrive before the form is shown or
            // after its handle is gone are dropped; UpdateControls reads the current state fresh
            // on its next call.
            if (this.IsHandleCreated)
            {

                // Queues UpdateControls onto the form's thread and returns without waiting.
                this.BeginInvoke(new MethodInvoker(this.UpdateControls));
            }
        }

		/// <summary>
		/// Occurs when access right for the connection changed
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		private void ConnectionAccessRightChangedEvent(object sender, EventArgs e)
        {

            // Same guard and queuing as for state changes, since access rights decide whether the
            // delete button is visible.
            if (this.IsHandleCreated)
            {

                this.BeginInvoke(new MethodInvoker(this.UpdateControls));
            }
        }

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		private void ActionCompletedEvent(Evrivik.Protocols.EvrivikAction action)
		{
			// Only a successful read replaces the grid; any other final state leaves rows and
			// systemVariables unchanged. The buffer is passed through the delegate type that
			// matches ParseSystemVariables.
			if (this.IsHandleCreated && action.State == ActionState.CompletedOK)
				this.BeginInvoke(new SystemVariablesInvoker(this.ParseSystemVariables), action.Buffer);
		}

		/// <summary>
		/// Eraseing of current system variable successfully complete
		/// </summary>
		/// <param name="ID">
		/// Identification number
		/// </param>
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		private void EraseActionCompleted(int ID)
		{
			// Only the first row whose Tag equals ID is removed.
			int indexForRemove = -1;

			for (int i = 0; i < this.gridData.Rows.Count; i++)
			{
				if (this.gridData.Rows[i].Tag is int
					&& (int)this.gridData.Rows[i].Tag == ID)
				{
					indexForRemove = i;
					break;
				}
			}

			if (indexForRemove >= 0)
				this.gridData.Rows.RemoveAt(indexForRemove);

			// Remove no longer variable from buffer
			if (this.systemVariables == null)
				return;

			// Scans record starts 0, 22, 44 and so on, checking the ID at offset + 4. Example: 66
			// bytes with the ID in the second record gives foundOffset 22. If the ID is absent,
			// the loop ends at 66, which is not below Size, so the buffer stays.
			long foundOffset = 0;

			while (foundOffset < this.systemVariables.Size)
			{
				// Check available space.
				if (foundOffset + 6 >
					this.systemVariables.Size)
				{
					// A tail too short to hold an ID is treated as not found by pushing the offset
					// to Size.
					foundOffset = this.systemVariables.Size;
					break;
				}

				if (this.systemVariables.GetUInt16(foundOffset + 4) == ID)
					break;
				foundOffset += RECORD_LENGTH;
			}

			if (foundOffset < this.systemVariables.Size)
			{
				// remove bytes from buffer
				BinaryBuffer newBuffer = new BinaryBuffer();
				// The new buffer is the bytes before the record followed by the bytes after it.
				// With the 66-byte example: bytes 0–21, then from offset 44 the 22 remaining
				// bytes, giving 44 bytes.
				newBuffer.SetBlock(0, this.systemVariables.GetBlock(0, (int)foundOffset));
				foundOffset += RECORD_LENGTH;
				newBuffer.SetBlock(newBuffer.Size, this.systemVariables.GetBlock(foundOffset,
					(int)this.systemVariables.Size - (int)foundOffset));
				this.systemVariables = newBuffer;
			}
		}
		
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public void ActionRefresh()
        {

            // Without a connection nothing happens; otherwise the result comes back later through
            // ActionCompletedEvent.
            if (this.Connection != null)
            {

                ActiveConnectionsForm.Instance.ReadSystemVariables
                    (this.Connection,
                    this.ActionCompletedEvent);
            }
        }

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		private void ActionDeleteSelectedVariables()
        {

            if (this.Connection == null)
                return;

            // Used as a set: several selected cells in one row yield one ID, and the keys come out
            // in ascending order, so requests go out in ID order.
            SortedList<int, int> variables = new SortedList<int, int>();

            foreach (DataGridViewCell cell in this.gridData.SelectedCells)
            {

                if (cell.OwningRow != null
                    && cell.OwningRow.Tag is int)
                {

                    // Get system variable ID.
                    int id = (int)cell.OwningRow.Tag;
                    variables[id] = id;
                }
            }

            if (variables.Count > 0)
            {

                Enum refEnum = GetSystemVariablesEnum();

                // Get confirmation message caption.
                string message;

                // With one variable the question names it by its enum caption; with more, a
                // generic question is shown.
                if (variables.Count == 1)
                {

                    // Get system variable description.
                    int id = variables.Keys[0];
                    EnumValue value = refEnum.Values[id];

                    message = String.Format(
                        Strings.QuestionDeleteSystemVariable_Format,
                        value.Caption);
                }
                else
                {

                    // There are more the one selected rows.
                    message = Strings.QuestionDeleteSystemVariablesSelected;
                }

                // Show yes no cancel dialog.
                if (MessageBox.Show
                    (this,
                    message,
                    Strings.Question,
                    MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {

                    // Sends one erase request per ID, each with its own handler that captures that
                    // request's ID. Rows and buffer bytes are removed only after the device
                    // reports success.
                    foreach (int varId in variables.Keys)
                    {

						// Get system variable description.
						int systemVariableID = varId;
						EnumValue value = refEnum.Values[systemVariableID];

						// Erase all variables.
						ActiveConnectionsForm.Instance.EraseOneSystemVariable
							(this.Connection,
							value.Caption,
							(uint)systemVariableID,
							new ActionEventHandler(delegate(Evrivik.Protocols.EvrivikAction action)
						{

							if (this.IsHandleCreated && action.State == ActionState.CompletedOK)
								this.BeginInvoke(new MethodInvoker<int>(this.EraseActionCompleted),
									systemVariableID);
						}));
					}// foreach
                }
            }
        }

		#endregion

		#region Event handlers

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		private void buttonDeleteOneVariable_Click(object sender, EventArgs e)
        {

            // Both the toolbar button and the context menu item are wired to this handler.
            ActionDeleteSelectedVariables();
        }

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		private void buttonRefresh_Click(object sender, EventArgs e)
        {

            ActionRefresh();
        }

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		private void menuitemCopySelected_Click(object sender, EventArgs e)
		{
			// The copy mode is switched only for this copy and restored in finally, so the grid's
			// own setting never changes. Exceptions are discarded and the user sees no message.
			DataGridViewClipboardCopyMode previousClipboardCopyMode = gridData.ClipboardCopyMode;

			try
			{
				gridData.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
				Clipboard.SetDataObject(gridData.GetClipboardContent());
			}
			catch { }
			finally
			{
				gridData.ClipboardCopyMode = previousClipboardCopyMode;
			}
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		private void menuitemCopySelectedHeaders_Click(object sender, EventArgs e)
		{
			// Same pattern as the plain copy, but header text is always included.
			DataGridViewClipboardCopyMode previousClipboardCopyMode = gridData.ClipboardCopyMode;

			try
			{
				gridData.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
				Clipboard.SetDataObject(gridData.GetClipboardContent());
			}
			catch { }
			finally
			{
				gridData.ClipboardCopyMode = previousClipboardCopyMode;
			}
		}
		
		#endregion

		#region Dock settings

        /// <summary>
        /// Writes the same sections and keys that LoadSettings reads; a sort index of -1 means no
        /// sorted column. The base string is built after these values are stored.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected override string GetPersistString()
        {

			// General
			this.DockSettings.SetGuid("General", DockSettingsConnectionGuid, this.ConnectionGuid);

			// Write file name.
			this.DockSettings.SetString
				("Source",
				DockSettingsParamFileName,
				this.FileName);

			// Write sort column index.
			this.DockSettings.SetInteger
				("Sounding",
				DockSettingsSortedColumnIndex,
				this.gridData.SortedColumn != null
				? this.gridData.SortedColumn.Index
				: -1);

            // Write sort order.
            this.DockSettings.SetBool
                ("Sounding",
                DockSettingsSortOrderDescending,
                this.gridData.SortOrder == SortOrder.Descending);

			// Write column widths.
			Evrivik.Utils.SaveColumnWidths(this.DockSettings, "Widths", this.gridData);

            return base.GetPersistString();
        }

        /// <summary>
        /// Load settings
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
		public override bool LoadSettings(Settings settings)
        {

			// General
			this.ConnectionGuid = settings.GetGuid("General", DockSettingsConnectionGuid, this.ConnectionGuid);

			// Read sort column index.
			int sortedColumnIndex = settings.GetInteger
				("Sounding",
				DockSettingsSortedColumnIndex,
				-1);

			// The range check ignores stored indexes that do not match the grid's columns. When a
			// file loads below, ParseSystemVariables re-sorts by the column set here.
			if (sortedColumnIndex >= 0
				&& sortedColumnIndex < this.gridData.Columns.Count)
			{
				// Read sort order.
				bool sortOrderDescending = settings.GetBool
					("Sounding",
					DockSettingsSortOrderDescending,
					false);

				// Sort the grid
				this.gridData.Sort
					(this.gridData.Columns[sortedColumnIndex],
					sortOrderDescending ? ListSortDirection.Descending : ListSortDirection.Ascending);
			}

			// Read column widths.
			Evrivik.Utils.LoadColumnWidths(settings, "Widths", this.gridData);

			// File
			string fileName = settings.GetString
				("Source",
				DockSettingsParamFileName,
				string.Empty);

			// On a successful load, control passes to base.LoadSettings. If loading throws, the
			// error is discarded and the result says only whether a connection GUID was stored.
			if (fileName != null
				&& System.IO.File.Exists(fileName))
			{
				// Try to load file.
				try
				{
					ParseSystemVariables(new BinaryBuffer(fileName));

                    // Remember filename
                    this.FileName = fileName;

					// Load next
					return base.LoadSettings(settings);
				}
				catch
				{
				}
				return ConnectionGuid != Guid.Empty;
			}

			// Return whether connection was in place.
			return this.ConnectionGuid != Guid.Empty;
        }

		#endregion

		#region SaveableForm implementation

		// Gets and sets current filename.
        public string FileName
        {

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return this.filename; }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set
            {

                // The title shows only the file part of the path, while the tooltip shows the full
                // path.
                this.filename = value;

                // Update title
                this.Text = Path.GetFileName(this.filename);

                // Update tooltip
                this.ToolTipText = this.filename;
            }
        }

        // Gets and sets modified status.
        public bool IsModified
        {

            // Always reports unmodified. The private setter only refreshes the caption, which is
            // why SaveAs assigns to it.
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return false; }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            private set
            {

                // Update caption.
                UpdateCaption();
            }
        }

        public bool AlwaysAllowSave
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get
            {
                return true;
            }
        }

        // Save
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void Save()
        {
            // Saves to the current filename; SaveAs returns at once if that name is empty.
            SaveAs(this.filename);
        }

        // Save as...
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void SaveAs(string filename)
        {

			// Null, empty and whitespace-only names do nothing. FileMode.Create overwrites an
			// existing file, and with no buffer yet an empty file is written. The stream is closed
			// in finally even if writing throws.
			if (string.IsNullOrEmpty(filename))
				return;

			if (filename.Trim() != string.Empty)
            {

				// Open file
				FileStream fs = new FileStream(filename, FileMode.Create);

				// Save file
				try
				{
					// Check data
					if (this.systemVariables != null)
						this.systemVariables.WriteTo(fs);
				}
				finally
				{
					// Close file
					fs.Close();
				}


                // Update files
                this.filename = filename;

                // Update modif
                this.IsModified = false;
            }
        }

        // Setup save dialog
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void SetSaveDialog(SaveFileDialog Dialog)
        {

            // The dialog starts from the current FileName and asks before overwriting.
            Dialog.Title = Strings.SaveSystemVariables;
            Dialog.CheckPathExists = true;
            Dialog.OverwritePrompt = true;
            Dialog.AutoUpgradeEnabled = true;

            Dialog.FileName = this.FileName;

            // The filter alternates description and pattern: system variable files as *.atsat,
            // then all files.
            Dialog.Filter = Strings.SystemVariables +
                "|*.atsat" + "|" +
                Strings.AllFiles +
                "|*.*";
        }

		#endregion

		#region IDeviceSaveableForm Members

		public string DeviceFileName
		{
			[MethodImplAttribute(MethodImplOptions.NoInlining)]
			get { return this.deviceFileName; }
		}

		// Not implemented
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public void DeviceSave()
		{

		}

		public bool IsDeviceSaveable
		{
			[MethodImplAttribute(MethodImplOptions.NoInlining)]
			get
			{
				return false;
			}
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public void SetDevice(Evrivik.Protocols.Connection Connection, string DeviceFileName)
		{

			this.deviceFileName = DeviceFileName;

			// The title is the text after the last '/'. Example: "dir/vars.atsat" gives
			// "vars.atsat"; a name with no slash or ending in '/' gives an empty title.
			int i = DeviceFileName.LastIndexOf('/');
			this.Text = (i >= 0 && (i + 1) < DeviceFileName.Length) ? DeviceFileName.Substring(i + 1) : string.Empty;

			// Update tooltip
			this.ToolTipText = this.deviceFileName;
			
		}
		#endregion
    }
}
