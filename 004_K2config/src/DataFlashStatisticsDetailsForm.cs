/*
 * Shows a read-only dialog that reports data flash capacity statistics and whether two
 * free-capacity checks pass. The caller passes block counts and a block size to SetData, which
 * fills a five-column grid and a summary label. The static Test methods multiply a block count by
 * the block size and compare the resulting byte amount to a fixed threshold. Helper methods map
 * each pass/fail result to a text, an icon and a text color. InitializeComponent builds the
 * controls, and the single button closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using K2config.Properties;

namespace K2config
{
	public class DataFlashStatisticsDetailsForm : Form
	{
		private IContainer components;

		/// <summary>
		/// Columns, in order: icon, description, size in megabytes, block count, test result text.
		/// </summary>
		private DataGridView grid;

		private Button buttonClose;

		/// <summary>
		/// Receives the overall verdict text from SetData.
		/// </summary>
		private Label labelTestResult;

		private Label labelSeparator;

		private DataGridViewImageColumn columnIcon;

		private DataGridViewTextBoxColumn columnDescription;

		private DataGridViewTextBoxColumn columnSize;

		private DataGridViewTextBoxColumn columnPageCount;

		private DataGridViewTextBoxColumn columnTestResult;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TestDataflash(int BlockSize, int TotalCount, int ReservedCount, int UserBlocksShabby20Perc, int UserBlocksShabby70Perc, int UserBlocksUnusable)
		{
			// Passes only when both free-capacity checks pass, and the 70 percent check runs only
			// if the 20 percent check passes.
			return TestShabby20Perc(BlockSize, UserBlocksShabby20Perc) && TestShabby70Perc(BlockSize, UserBlocksShabby70Perc);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TestShabby20Perc(int BlockSize, int UserBlocksShabby20Perc)
		{
			// Byte amount is the block count times the block size. For example, zero blocks gives
			// zero bytes and fails.
			return (long)(UserBlocksShabby20Perc * BlockSize) >= 5242880L;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TestShabby70Perc(int BlockSize, int UserBlocksShabby70Perc)
		{
			return (long)(UserBlocksShabby70Perc * BlockSize) >= 6291456L;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DataFlashStatisticsDetailsForm()
		{
			InitializeComponent();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void buttonClose_Click(object sender, EventArgs e)
		{
			// Overrides the button's own Cancel result, so closing through this button reports OK
			// to the caller.
			base.DialogResult = System.Windows.Forms.DialogResult.OK;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetMBString(int bytes)
		{
			// Divides by 1024 twice. For example, 3145728 bytes gives 3.0, which is then placed
			// into a localized format string.
			double num = (double)bytes / 1024.0 / 1024.0;
			return string.Format(K2config.Strings_.Get(59170), num);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetTestResultString(bool testResult)
		{
			if (testResult)
			{
				return Strings.OK;
			}
			return Strings.Failed;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Image GetTestResultImage(bool testResult)
		{
			if (testResult)
			{
				return Resources.ImageStateOk;
			}
			return Resources.ImageStateError;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private System.Drawing.Color GetTestResultForeColor(bool testResult)
		{
			if (testResult)
			{
				return System.Drawing.Color.Green;
			}
			return System.Drawing.Color.Red;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetData(int BlockSize, int TotalCount, int ReservedCount, int UserBlocksShabby20Perc, int UserBlocksShabby70Perc, int UserBlocksUnusable)
		{
			// Rows are cleared first, so repeated calls replace the table instead of appending to
			// it.
			grid.Rows.Clear();
			// Informational row with a blank icon and an empty result cell, since no check applies
			// to the total.
			grid.Rows.Add(Resources.ImageEmpty, Strings.DataFlash_TotalCapacity, GetMBString(TotalCount * BlockSize), TotalCount, string.Empty);
			bool passed20 = TestShabby20Perc(BlockSize, UserBlocksShabby20Perc);
			int index = grid.Rows.Add(GetTestResultImage(passed20), Strings.DataFlash_FreeCapacity20, GetMBString(UserBlocksShabby20Perc * BlockSize), UserBlocksShabby20Perc, GetTestResultString(passed20));
			// Colors the whole row's text green on pass and red on failure.
			grid.Rows[index].DefaultCellStyle.ForeColor = GetTestResultForeColor(passed20);
			bool passed70 = TestShabby70Perc(BlockSize, UserBlocksShabby70Perc);
			index = grid.Rows.Add(GetTestResultImage(passed70), Strings.DataFlash_FreeCapacity70, GetMBString(UserBlocksShabby70Perc * BlockSize), UserBlocksShabby70Perc, GetTestResultString(passed70));
			grid.Rows[index].DefaultCellStyle.ForeColor = GetTestResultForeColor(passed70);
			index = grid.Rows.Add(GetTestResultImage(passed70), Strings.DataFlash_FreeCapacityBad, GetMBString(UserBlocksUnusable * BlockSize), UserBlocksUnusable, GetTestResultString(passed70));
			grid.Rows[index].DefaultCellStyle.ForeColor = GetTestResultForeColor(passed70);
			// Reserved blocks are listed like the total, with no check.
			grid.Rows.Add(Resources.ImageEmpty, Strings.DataFlash_ReservedCapacity, GetMBString(ReservedCount * BlockSize), ReservedCount, string.Empty);
			// The label repeats the verdict of the two free-capacity checks shown in the grid.
			if (TestDataflash(BlockSize, TotalCount, ReservedCount, UserBlocksShabby20Perc, UserBlocksShabby70Perc, UserBlocksUnusable))
			{
				labelTestResult.Text = Strings.Message_DataflashCheck_OK;
			}
			else
			{
				labelTestResult.Text = Strings.Message_DataflashCheck_Bad;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void Dispose(bool disposing)
		{
			// The components container exists only if designer components were added, so it is
			// checked for null.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// BeginInit and SuspendLayout wrap the setup so the grid and layout are not updated until
		/// every property and resource has been applied.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(DataFlashStatisticsDetailsForm));
			DataGridViewCellStyle dataGridViewCellStyle = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
			grid = new DataGridView();
			buttonClose = new Button();
			labelTestResult = new Label();
			labelSeparator = new Label();
			columnIcon = new DataGridViewImageColumn();
			columnDescription = new DataGridViewTextBoxColumn();
			columnSize = new DataGridViewTextBoxColumn();
			columnPageCount = new DataGridViewTextBoxColumn();
			columnTestResult = new DataGridViewTextBoxColumn();
			((ISupportInitialize)grid).BeginInit();
			SuspendLayout();
			resources.ApplyResources(grid, K2config.Strings_.Get(59194));
			grid.AllowUserToAddRows = false;
			grid.AllowUserToDeleteRows = false;
			grid.AllowUserToResizeRows = false;
			grid.BackgroundColor = System.Drawing.Color.White;
			grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			grid.Columns.AddRange(columnIcon, columnDescription, columnSize, columnPageCount, columnTestResult);
			grid.Name = K2config.Strings_.Get(59206);
			grid.ReadOnly = true;
			grid.RowHeadersVisible = false;
			resources.ApplyResources(buttonClose, K2config.Strings_.Get(59218));
			buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			buttonClose.Name = K2config.Strings_.Get(59244);
			buttonClose.UseVisualStyleBackColor = true;
			buttonClose.Click += new EventHandler(buttonClose_Click);
			resources.ApplyResources(labelTestResult, K2config.Strings_.Get(59270));
			labelTestResult.Name = K2config.Strings_.Get(59304);
			labelTestResult.UseMnemonic = false;
			resources.ApplyResources(labelSeparator, K2config.Strings_.Get(59338));
			labelSeparator.BorderStyle = BorderStyle.Fixed3D;
			labelSeparator.Name = K2config.Strings_.Get(59370);
			columnIcon.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(columnIcon, K2config.Strings_.Get(59402));
			columnIcon.Name = K2config.Strings_.Get(59426);
			columnIcon.ReadOnly = true;
			columnIcon.Resizable = DataGridViewTriState.False;
			columnDescription.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(columnDescription, K2config.Strings_.Get(59450));
			columnDescription.Name = K2config.Strings_.Get(59488);
			columnDescription.ReadOnly = true;
			columnDescription.SortMode = DataGridViewColumnSortMode.NotSortable;
			columnSize.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			dataGridViewCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
			columnSize.DefaultCellStyle = dataGridViewCellStyle;
			resources.ApplyResources(columnSize, K2config.Strings_.Get(59526));
			columnSize.Name = K2config.Strings_.Get(59550);
			columnSize.ReadOnly = true;
			columnSize.SortMode = DataGridViewColumnSortMode.NotSortable;
			columnPageCount.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleRight;
			columnPageCount.DefaultCellStyle = dataGridViewCellStyle2;
			resources.ApplyResources(columnPageCount, K2config.Strings_.Get(59574));
			columnPageCount.Name = K2config.Strings_.Get(59608);
			columnPageCount.ReadOnly = true;
			columnPageCount.SortMode = DataGridViewColumnSortMode.NotSortable;
			columnTestResult.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleCenter;
			columnTestResult.DefaultCellStyle = dataGridViewCellStyle3;
			resources.ApplyResources(columnTestResult, K2config.Strings_.Get(59642));
			columnTestResult.Name = K2config.Strings_.Get(59678);
			columnTestResult.ReadOnly = true;
			columnTestResult.SortMode = DataGridViewColumnSortMode.NotSortable;
			AcceptButton = buttonClose;
			resources.ApplyResources(this, K2config.Strings_.Get(59714));
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = buttonClose;
			base.Controls.Add(labelSeparator);
			base.Controls.Add(labelTestResult);
			base.Controls.Add(buttonClose);
			base.Controls.Add(grid);
			DoubleBuffered = true;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = K2config.Strings_.Get(59728);
			ShowInTaskbar = false;
			((ISupportInitialize)grid).EndInit();
			ResumeLayout(false);
		}
	}
}
