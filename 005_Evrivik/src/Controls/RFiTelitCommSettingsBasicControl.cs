/*
 * A WinForms control that edits the radio settings of an RFiTelitCommSettings object: logical
 * address, mode, subband, channel, speed, power, AES key and flag, WORTimeout and promiscuous
 * mode. SetData copies an object into the controls, forcing each number into its NumericUpDown
 * range and each code onto a key of its combo box list, and GetData writes the controls back. The
 * four combo boxes start on built-in lists and can be switched to lists built from Enum objects
 * through the Enum properties. CheckData reports an AES key whose length isn't 16, with the
 * control to focus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Evrivik.Classes;
using Enum = Evrivik.Classes.Enum;

namespace Evrivik.Controls
{
	public class RFiTelitCommSettingsBasicControl : UserControl
	{		
		/// <summary>
		/// The Enum objects last assigned through the Enum properties; null means the combo box
		/// shows its built-in list instead.
		/// </summary>
		private Enum enumMode;	
		private Enum enumSubband;	
		private Enum enumSpeed;	
		private Enum enumPower;	
		
		private IContainer components;
		private TextBox textboxPhysicalAddress;
		private NumericUpDown numericLogicalAddress;
		private Label labelLogicalAddress;
		private Label labelPhysicalAddress;
		private Label labelMode;
		private ComboBox comboboxMode;
		private Label labelSubband;
		private Label labelChannel;
		private Label labelSpeed;
		private Label labelPower;
		private Label labelAESKey;
		private Label labelWORTimeout;
		private ComboBox comboboxSubband;
		private ComboBox comboboxSpeed;
		private ComboBox comboboxPower;
		private NumericUpDown numericChannel;
		private TextBox textboxAESKey;
		private NumericUpDown numericWORTimeout;
		private CheckBox checkboxPromiscuousMode;
		private CheckBox checkboxUseAESEncryption;
		private Label labelWORTimeoutMSec;
		
		/// <summary>
		/// Built-in choices: each key is the number stored in the settings, each caption the text
		/// shown. Keys must stay ascending for SetValidValue.
		/// </summary>
		private static readonly List<KeyValuePair<int, string>> Modes = new List<KeyValuePair<int, string>>(new KeyValuePair<int, string>[]{
			new KeyValuePair<int, string>(1, "1 Transparent"), 
			new KeyValuePair<int, string>(9, "9 Secured Address Mode")
		});
		
		/// <summary>
		/// Subband keys skip numbers (0, 2, 6, 8, 10), so a stored subband between them is rounded
		/// down by SetValidValue.
		/// </summary>
		private static readonly List<KeyValuePair<int, string>> Subbands = new List<KeyValuePair<int, string>>(new KeyValuePair<int, string>[]{
			new KeyValuePair<int, string>(0, "0 - g1 (868.0-868.6 MHz)"), 
			new KeyValuePair<int, string>(2, "2 - g2 (868.7-869.2 MHz)"),
			new KeyValuePair<int, string>(6, "6 - g3 (869.4-869.65 MHz)"),
			new KeyValuePair<int, string>(8, "8 - g4 (869.7-870.0 MHz)"), 
			new KeyValuePair<int, string>(10, "10 - g (863.0-870.0 MHz)")
		});
		
		private static readonly List<KeyValuePair<int, string>> Speeds = new List<KeyValuePair<int, string>>(new KeyValuePair<int, string>[]{
			new KeyValuePair<int, string>(0, "0 - 4800Bd"), 
			new KeyValuePair<int, string>(1, "1 - 9600Bd"),
			new KeyValuePair<int, string>(2, "2 - 19200Bd"),
			new KeyValuePair<int, string>(3, "3 - 38400Bd"), 
			new KeyValuePair<int, string>(4, "4 - 115200Bd")
		});
		
		private static readonly List<KeyValuePair<int, string>> Powers = new List<KeyValuePair<int, string>>(new KeyValuePair<int, string>[]{
			new KeyValuePair<int, string>(0, "0 - (-8dBm, 0.16mW)"), 
			new KeyValuePair<int, string>(1, "1 - (-5dBm, 0.32mW)"), 
			new KeyValuePair<int, string>(2, "2 - (-2dBm, 0,63mW)"),
			new KeyValuePair<int, string>(3, "3 - (+1dBm, 1.26mW)"), 
			new KeyValuePair<int, string>(4, "4 - (+4dBm, 2.5mW)"), 
			new KeyValuePair<int, string>(5, "5 - (+7dBm, 5.0mW)"), 
			new KeyValuePair<int, string>(6, "6 - (+10dBm, 10mW)"), 
			new KeyValuePair<int, string>(7, "7 - (+14dBm, 25mW)")
		});

		
		/// <summary>
		/// The lists are bound before SetData because SetValidValue reads each combo box's
		/// DataSource. A new settings object then fills every field with whatever values it holds,
		/// clamped like any other input.
		/// </summary>
		public RFiTelitCommSettingsBasicControl() : base()
		{
			this.InitializeComponent();
			this.SetEnum(this.comboboxMode, Modes);
			this.SetEnum(this.comboboxSubband, Subbands);
			this.SetEnum(this.comboboxSpeed, Speeds);
			this.SetEnum(this.comboboxPower, Powers);
			
			this.SetData(new RFiTelitCommSettings());
		}
		
		/// <summary>
		/// Clamps to the control's Minimum..Maximum, since assigning an out-of-range Value to a
		/// NumericUpDown throws. A WORTimeout of 5 becomes 10, and one of 70000 becomes 65535.
		/// </summary>
		private void SetValidValue(NumericUpDown numeric, decimal value)
		{
			numeric.Value = Math.Min(numeric.Maximum, Math.Max(numeric.Minimum, value));
		}
		
		private void SetValidValue(ComboBox combobox, int value)
		{
			List<KeyValuePair<int, string>> enumList = (List<KeyValuePair<int, string>>)combobox.DataSource;
			// The keys are listed in ascending order. The value is moved down to the nearest listed
			// key, or up to the first one. A subband of 4 becomes 2; 12 becomes 10.
			int listed = enumList[0].Key;
			foreach(KeyValuePair<int, string> item in enumList)
			{
				if(item.Key <= value)
				{
					listed = item.Key;
				}
			}
			combobox.SelectedValue = listed;
		}
		
		/// <summary>
		/// A null argument leaves the controls unchanged. The AES box is ticked only when every bit
		/// of Flag_AES is set in RFFlags, so other bits in RFFlags don't affect it.
		/// </summary>
		public void SetData(RFiTelitCommSettings settings)
		{
			if(settings != null)
			{
				this.SetValidValue(this.numericLogicalAddress,  settings.LogicalAddress);
				this.SetValidValue(this.comboboxMode, settings.Mode);
				this.SetValidValue(this.comboboxSubband, settings.Subband);
				this.SetValidValue(this.numericChannel, settings.Channel);
				this.SetValidValue(this.comboboxSpeed, settings.RFSpeed);
				this.SetValidValue(this.comboboxPower, settings.RFPower);
				this.textboxAESKey.Text = settings.AESKey;
				this.checkboxUseAESEncryption.Checked = (settings.RFFlags & RFiTelitCommSettings.Flag_AES) == RFiTelitCommSettings.Flag_AES;
				this.SetValidValue(this.numericWORTimeout, settings.WORTimeout);
				this.checkboxPromiscuousMode.Checked = settings.PromiscuousMode;
			}
		}
		
		/// <summary>
		/// Overwrites the given object in place, and null is ignored. PhysicalAddress is not read
		/// from a control but copied from LogicalAddress, matching the read-only box that mirrors
		/// it.
		/// </summary>
		public void GetData(RFiTelitCommSettings settings)
		{
			if(settings != null)
			{
				settings.LogicalAddress = Convert.ToUInt32(this.numericLogicalAddress.Value);
				settings.PhysicalAddress = settings.LogicalAddress;
				settings.Mode = Convert.ToInt32(this.comboboxMode.SelectedValue);
				settings.Subband = Convert.ToInt32(this.comboboxSubband.SelectedValue);
				settings.Channel = Convert.ToInt32(this.numericChannel.Value);
				settings.RFSpeed = Convert.ToInt32(this.comboboxSpeed.SelectedValue);
				settings.RFPower = Convert.ToInt32(this.comboboxPower.SelectedValue);
				settings.AESKey = this.textboxAESKey.Text;
				// The flags are replaced as a whole, not merged: ticking the box stores 253 and
				// clearing it stores Default_RFFlags, so other bits from the object passed to
				// SetData are not carried over.
				if(this.checkboxUseAESEncryption.Checked)
				{
					settings.RFFlags = 253;
				}
				else
				{
					settings.RFFlags = RFiTelitCommSettings.Default_RFFlags;
				}
				settings.WORTimeout = Convert.ToInt32(this.numericWORTimeout.Value);
				settings.PromiscuousMode = this.checkboxPromiscuousMode.Checked;
			}
		}
		
		/// <summary>
		/// Keeps the read-only physical address box showing the same number as the logical address;
		/// on any exception the box is emptied instead.
		/// </summary>
		private void numericLogicalAddress_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				this.textboxPhysicalAddress.Text = this.numericLogicalAddress.Value.ToString();
			}
			catch (Exception ex)
			{
				this.textboxPhysicalAddress.Text = string.Empty;
			}
		}
		
		/// <summary>
		/// ValueMember and DisplayMember are set before DataSource, so the items show their caption
		/// and SelectedValue returns the int key that GetData converts. The drop-down width is then
		/// taken from Utils.ComboBox.GetMinDropDownWidth.
		/// </summary>
		private void SetEnum(ComboBox combobox, List<KeyValuePair<int, string>> enumerator)
		{
			combobox.ValueMember = "Key";
			combobox.DisplayMember = "Value";
			combobox.DataSource = enumerator;
			combobox.DropDownWidth = Utils.ComboBox.GetMinDropDownWidth(combobox);
		}

		/// <summary>
		/// Turns each EnumValue into a key/caption pair in the order of enumerator.Values, which
		/// SetValidValue treats as ascending. A null Enum yields the built-in default list itself.
		/// </summary>
		private List<KeyValuePair<int, string>> CreateEnum(Enum enumerator, List<KeyValuePair<int, string>> defaultValue)
		{
			if(enumerator == null)
			{
				return defaultValue;
			}
			else
			{
				List<KeyValuePair<int, string>> enumList = new List<KeyValuePair<int, string>>();
				foreach(EnumValue enumValue in enumerator.Values)
				{
					enumList.Add(new KeyValuePair<int, string>(enumValue.Value, enumValue.Caption));
				}
				return enumList;
			}
		}
		
		/// <summary>
		/// Only the AES key is checked, and it must be exactly 16 characters even when encryption
		/// is off. On failure it returns the Strings.Error_AESKeyLength message with the text box
		/// as control; on success both outputs are null.
		/// </summary>
		public string CheckData(out Control control)
		{
			if(this.textboxAESKey.Text.Length != 16)
			{
				control = this.textboxAESKey;
				return Strings.Error_AESKeyLength;
			}
			
			control = null;
			return null;
		}
		
		/// <summary>
		/// Setting any of these four properties rebinds its combo box to a new list but doesn't
		/// re-apply the current settings, so a SetData call afterwards is what puts a stored value
		/// onto the new keys.
		/// </summary>
		public Enum EnumMode
		{
			get{ return this.enumMode; }
			set
			{
				this.enumMode = value;
				this.SetEnum(comboboxMode, this.CreateEnum(this.enumMode, Modes));
			}
		}
		
		public Enum EnumSubband
		{
			get{ return this.enumSubband; }
			set
			{
				this.enumSubband = value;
				this.SetEnum(comboboxSubband, this.CreateEnum(this.enumSubband, Subbands));
			}
		}
		
		public Enum EnumSpeed
		{
			get{ return this.enumSpeed; }
			set
			{
				this.enumSpeed = value;
				this.SetEnum(comboboxSpeed, this.CreateEnum(this.enumSpeed, Speeds));
			}
		}
		
		public Enum EnumPower
		{
			get{ return this.enumPower; }
			set
			{
				this.enumPower = value;
				this.SetEnum(comboboxPower, this.CreateEnum(this.enumPower, Powers));
			}
		}
		
		/// <summary>
		/// Releases the component container only when disposing is true, then lets the base class
		/// dispose the child controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Designer layout. It sets the ranges SetValidValue clamps to: logical address and
		/// WORTimeout up to 65535, channel up to 59, and WORTimeout from 10, which is also its
		/// start value. The combo boxes are DropDownList, so only listed entries can be chosen, and
		/// the logical address ValueChanged handler is hooked here.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RFiTelitCommSettingsBasicControl));
			this.textboxPhysicalAddress = new System.Windows.Forms.TextBox();
			this.numericLogicalAddress = new System.Windows.Forms.NumericUpDown();
			this.labelLogicalAddress = new System.Windows.Forms.Label();
			this.labelPhysicalAddress = new System.Windows.Forms.Label();
			this.labelMode = new System.Windows.Forms.Label();
			this.comboboxMode = new System.Windows.Forms.ComboBox();
			this.labelSubband = new System.Windows.Forms.Label();
			this.labelChannel = new System.Windows.Forms.Label();
			this.labelSpeed = new System.Windows.Forms.Label();
			this.labelPower = new System.Windows.Forms.Label();
			this.labelAESKey = new System.Windows.Forms.Label();
			this.labelWORTimeout = new System.Windows.Forms.Label();
			this.comboboxSubband = new System.Windows.Forms.ComboBox();
			this.comboboxSpeed = new System.Windows.Forms.ComboBox();
			this.comboboxPower = new System.Windows.Forms.ComboBox();
			this.numericChannel = new System.Windows.Forms.NumericUpDown();
			this.textboxAESKey = new System.Windows.Forms.TextBox();
			this.numericWORTimeout = new System.Windows.Forms.NumericUpDown();
			this.checkboxPromiscuousMode = new System.Windows.Forms.CheckBox();
			this.checkboxUseAESEncryption = new System.Windows.Forms.CheckBox();
			this.labelWORTimeoutMSec = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.numericLogicalAddress)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericChannel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericWORTimeout)).BeginInit();
			this.SuspendLayout();
			// 
			// textboxPhysicalAddress
			// 
			resources.ApplyResources(this.textboxPhysicalAddress, "textboxPhysicalAddress");
			this.textboxPhysicalAddress.Name = "textboxPhysicalAddress";
			this.textboxPhysicalAddress.ReadOnly = true;
			// 
			// numericLogicalAddress
			// 
			resources.ApplyResources(this.numericLogicalAddress, "numericLogicalAddress");
			this.numericLogicalAddress.Maximum = new decimal(new int[] {
						65535,
						0,
						0,
						0});
			this.numericLogicalAddress.Name = "numericLogicalAddress";
			this.numericLogicalAddress.ValueChanged += new System.EventHandler(this.numericLogicalAddress_ValueChanged);
			// 
			// labelLogicalAddress
			// 
			resources.ApplyResources(this.labelLogicalAddress, "labelLogicalAddress");
			this.labelLogicalAddress.Name = "labelLogicalAddress";
			// 
			// labelPhysicalAddress
			// 
			resources.ApplyResources(this.labelPhysicalAddress, "labelPhysicalAddress");
			this.labelPhysicalAddress.Name = "labelPhysicalAddress";
			// 
			// labelMode
			// 
			resources.ApplyResources(this.labelMode, "labelMode");
			this.labelMode.Name = "labelMode";
			// 
			// comboboxMode
			// 
			this.comboboxMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboboxMode.FormattingEnabled = true;
			resources.ApplyResources(this.comboboxMode, "comboboxMode");
			this.comboboxMode.Name = "comboboxMode";
			// 
			// labelSubband
			// 
			resources.ApplyResources(this.labelSubband, "labelSubband");
			this.labelSubband.Name = "labelSubband";
			// 
			// labelChannel
			// 
			resources.ApplyResources(this.labelChannel, "labelChannel");
			this.labelChannel.Name = "labelChannel";
			// 
			// labelSpeed
			// 
			resources.ApplyResources(this.labelSpeed, "labelSpeed");
			this.labelSpeed.Name = "labelSpeed";
			// 
			// labelPower
			// 
			resources.ApplyResources(this.labelPower, "labelPower");
			this.labelPower.Name = "labelPower";
			// 
			// labelAESKey
			// 
			resources.ApplyResources(this.labelAESKey, "labelAESKey");
			this.labelAESKey.Name = "labelAESKey";
			// 
			// labelWORTimeout
			// 
			resources.ApplyResources(this.labelWORTimeout, "labelWORTimeout");
			this.labelWORTimeout.Name = "labelWORTimeout";
			// 
			// comboboxSubband
			// 
			this.comboboxSubband.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboboxSubband.FormattingEnabled = true;
			resources.ApplyResources(this.comboboxSubband, "comboboxSubband");
			this.comboboxSubband.Name = "comboboxSubband";
			// 
			// comboboxSpeed
			// 
			this.comboboxSpeed.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboboxSpeed.FormattingEnabled = true;
			resources.ApplyResources(this.comboboxSpeed, "comboboxSpeed");
			this.comboboxSpeed.Name = "comboboxSpeed";
			// 
			// comboboxPower
			// 
			this.comboboxPower.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboboxPower.FormattingEnabled = true;
			resources.ApplyResources(this.comboboxPower, "comboboxPower");
			this.comboboxPower.Name = "comboboxPower";
			// 
			// numericChannel
			// 
			resources.ApplyResources(this.numericChannel, "numericChannel");
			this.numericChannel.Maximum = new decimal(new int[] {
						59,
						0,
						0,
						0});
			this.numericChannel.Name = "numericChannel";
			// 
			// textboxAESKey
			// 
			resources.ApplyResources(this.textboxAESKey, "textboxAESKey");
			this.textboxAESKey.Name = "textboxAESKey";
			// 
			// numericWORTimeout
			// 
			resources.ApplyResources(this.numericWORTimeout, "numericWORTimeout");
			this.numericWORTimeout.Maximum = new decimal(new int[] {
						65535,
						0,
						0,
						0});
			this.numericWORTimeout.Minimum = new decimal(new int[] {
						10,
						0,
						0,
						0});
			this.numericWORTimeout.Name = "numericWORTimeout";
			this.numericWORTimeout.Value = new decimal(new int[] {
						10,
						0,
						0,
						0});
			// 
			// checkboxPromiscuousMode
			// 
			resources.ApplyResources(this.checkboxPromiscuousMode, "checkboxPromiscuousMode");
			this.checkboxPromiscuousMode.Name = "checkboxPromiscuousMode";
			this.checkboxPromiscuousMode.UseVisualStyleBackColor = true;
			// 
			// checkboxUseAESEncryption
			// 
			resources.ApplyResources(this.checkboxUseAESEncryption, "checkboxUseAESEncryption");
			this.checkboxUseAESEncryption.Name = "checkboxUseAESEncryption";
			this.checkboxUseAESEncryption.UseVisualStyleBackColor = true;
			// 
			// labelWORTimeoutMSec
			// 
			resources.ApplyResources(this.labelWORTimeoutMSec, "labelWORTimeoutMSec");
			this.labelWORTimeoutMSec.Name = "labelWORTimeoutMSec";
			// 
			// RFiTelitCommSettingsBasicControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.labelWORTimeoutMSec);
			this.Controls.Add(this.checkboxUseAESEncryption);
			this.Controls.Add(this.checkboxPromiscuousMode);
			this.Controls.Add(this.numericWORTimeout);
			this.Controls.Add(this.textboxAESKey);
			this.Controls.Add(this.numericChannel);
			this.Controls.Add(this.comboboxPower);
			this.Controls.Add(this.comboboxSpeed);
			this.Controls.Add(this.comboboxSubband);
			this.Controls.Add(this.labelWORTimeout);
			this.Controls.Add(this.labelAESKey);
			this.Controls.Add(this.labelPower);
			this.Controls.Add(this.labelSpeed);
			this.Controls.Add(this.labelChannel);
			this.Controls.Add(this.labelSubband);
			this.Controls.Add(this.comboboxMode);
			this.Controls.Add(this.labelMode);
			this.Controls.Add(this.textboxPhysicalAddress);
			this.Controls.Add(this.numericLogicalAddress);
			this.Controls.Add(this.labelLogicalAddress);
			this.Controls.Add(this.labelPhysicalAddress);
			this.Name = "RFiTelitCommSettingsBasicControl";
			((System.ComponentModel.ISupportInitialize)(this.numericLogicalAddress)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericChannel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericWORTimeout)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
