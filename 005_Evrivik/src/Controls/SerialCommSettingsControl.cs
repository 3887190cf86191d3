/*
 * A WinForms control that edits the serial port settings in a SerialCommSettings object, plus a
 * name for them. The constructor fills the choice lists and applies defaults through
 * SetData(null). SetData copies an object into the controls and GetData writes them back into
 * another. Port names are re-read each time the port list opens, and both the name and the port
 * text can be typed freely. The labels, combo boxes and name box are exposed as properties so an
 * enclosing form can work with them directly.
 */
using Evrivik.Classes;
using System;
using Enum = System.Enum;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace Evrivik.Controls
{
	public class SerialCommSettingsControl : UserControl
	{
		private IContainer components;
		private Label labelPortName;
		private Label labelBaudrate;
		private Label labelDatabits;
		private Label labelParity;
		private Label labelStopbits;
		private Label labelHandshake;
		private ComboBox comboboxPortName;
		private ComboBox comboboxBaudrate;
		private ComboBox comboboxDatabits;
		private ComboBox comboboxParity;
		private ComboBox comboboxStopbits;
		private ComboBox comboboxHandshake;
		private Label labelName;
		private TextBox textboxName;
		private CheckBox checkboxDTR;
		private CheckBox checkboxRTS;
		
		/// <summary>
		/// Baud rates and data bits are int arrays, and the other three lists are System.IO.Ports
		/// enum values. The items are therefore boxed ints and enum values, which SetData matches
		/// and GetData casts back. MaxDropDownItems equals the count, so all twelve rates show
		/// without scrolling.
		/// </summary>
		public SerialCommSettingsControl() : base()
		{
			this.InitializeComponent();			
			this.comboboxPortName.Items.AddRange(Utils.GetSerialPortNames(true));
			this.comboboxBaudrate.DataSource = new Int32[]{ 300, 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200, 230400, 460800, 921600 };
			this.comboboxBaudrate.MaxDropDownItems = this.comboboxBaudrate.Items.Count;
			this.comboboxDatabits.DataSource = new Int32[]{ 5, 6, 7, 8 };
			this.comboboxParity.DataSource = Enum.GetValues(typeof(Parity));
			this.comboboxStopbits.DataSource = Enum.GetValues(typeof(StopBits));
			this.comboboxHandshake.DataSource = Enum.GetValues(typeof(Handshake));
		
			this.SetData(null);
		}
		
		/// <summary>
		/// Each combo box assignment has its own empty catch, so a value that can't be applied
		/// leaves that box as it was while the rest still load. The port uses Text rather than a
		/// selection because the port box is editable, so a name not currently present still shows.
		/// </summary>
		public virtual void SetData(SerialCommSettings settings)
		{
			if(settings != null)
			{
                this.textboxName.Text = settings.Name;
				try{ this.comboboxPortName.Text = settings.PortName; }catch(Exception ex){}
				try{ this.comboboxBaudrate.SelectedItem = settings.BaudRate; }catch(Exception ex){}
				try{ this.comboboxDatabits.SelectedItem = settings.DataBits; }catch(Exception ex){}
				try{ this.comboboxParity.SelectedItem = settings.Parity; }catch(Exception ex){}
				try{ this.comboboxStopbits.SelectedItem = settings.StopBits; }catch(Exception ex){}
				try{ this.comboboxHandshake.SelectedItem = settings.Handshake; }catch(Exception ex){}
				this.checkboxDTR.Checked = settings.DTR;
				this.checkboxRTS.Checked = settings.RTS;
			}
			else
			{
                // Null selects the defaults: first port, 115200 baud, 8 data bits, no parity, one
                // stop bit, no handshake, DTR on and RTS off. With no ports present, index 0 is
                // out of range and that exception is ignored.
                this.textboxName.Text = string.Empty;
				try{ this.comboboxPortName.SelectedIndex = 0; }catch(Exception ex){}
				try{ this.comboboxBaudrate.SelectedItem = 115200; }catch(Exception ex){}
				try{ this.comboboxDatabits.SelectedItem = 8; }catch(Exception ex){}
				try{ this.comboboxParity.SelectedItem = Parity.None; }catch(Exception ex){}
				try{ this.comboboxStopbits.SelectedItem = StopBits.One; }catch(Exception ex){}
				try{ this.comboboxHandshake.SelectedItem = Handshake.None; }catch(Exception ex){}
				this.checkboxDTR.Checked = true;
				this.checkboxRTS.Checked = false;
			}
		}
		
		/// <summary>
		/// Writes into the given object and ignores null. The casts rely on each DropDownList box
		/// having an item selected. The port comes from Text, so a typed name is kept exactly as
		/// typed.
		/// </summary>
		public virtual void GetData(SerialCommSettings settings)
		{
			if(settings != null)
			{
                settings.Name = this.textboxName.Text;
				settings.PortName = this.comboboxPortName.Text;
				settings.BaudRate = (int)this.comboboxBaudrate.SelectedItem;
				settings.DataBits = (int)this.comboboxDatabits.SelectedItem;
				settings.Parity = (Parity)this.comboboxParity.SelectedItem;
				settings.StopBits = (StopBits)this.comboboxStopbits.SelectedItem;
				settings.Handshake = (Handshake)this.comboboxHandshake.SelectedItem;
				settings.DTR = this.checkboxDTR.Checked;
				settings.RTS = this.checkboxRTS.Checked;
			}
		}
		
		/// <summary>
		/// TemplateName and PortName give the current text without building a settings object.
		/// </summary>
		public string TemplateName
		{
			get{ return this.textboxName.Text; }
		}
		
		public string PortName
		{
			get{ return this.comboboxPortName.Text; }
		}
		
		/// <summary>
		/// Runs each time the port list opens, so ports attached or removed since the last look
		/// appear. The drop-down width then follows the new names, replacing the 350 set in the
		/// designer.
		/// </summary>
		private void comboboxPortName_DropDown(object sender, EventArgs e)
		{
			this.comboboxPortName.Items.Clear();
			this.comboboxPortName.Items.AddRange(Utils.GetSerialPortNames(true));
			this.comboboxPortName.DropDownWidth = Utils.ComboBox.GetMinDropDownWidth(this.comboboxPortName);
		}
		
		/// <summary>
		/// These accessors hand out the inner labels, combo boxes and name box themselves, so
		/// changes made through them act on this control directly.
		/// </summary>
		public Label LabelPortName
		{
			get{ return this.labelPortName; }
		}

		public Label LabelBaudrate
		{
			get{ return this.labelBaudrate; }
		}

		public Label LabelDatabits
		{
			get{ return this.labelDatabits; }
		}

		public Label LabelParity
		{
			get{ return this.labelParity; }
		}

		public Label LabelStopbits
		{
			get{ return this.labelStopbits; }
		}

		public Label LabelHandshake
		{
			get{ return this.labelHandshake; }
		}

		public ComboBox ComboBoxPortName
		{
			get{ return this.comboboxPortName; }
		}

		public ComboBox ComboBoxBaudrate
		{
			get{ return this.comboboxBaudrate; }
		}

		public ComboBox ComboBoxDatabits
		{
			get{ return this.comboboxDatabits; }
		}

		public ComboBox ComboBoxParity
		{
			get{ return this.comboboxParity; }
		}

		public ComboBox ComboBoxStopbits
		{
			get{ return this.comboboxStopbits; }
		}

		public ComboBox ComboBoxHandshake
		{
			get{ return this.comboboxHandshake; }
		}
		
		public Label LabelName
		{
			get{ return this.labelName; }
		}
		
		public TextBox TextBoxName
		{
			get{ return this.textboxName; }
		}
		
		/// <summary>
		/// Releases the component container only when disposing is true, then lets the base class
		/// dispose the child controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null)) {
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Designer layout. Every combo box except the port box is a DropDownList, which limits
		/// choices to its bound items, and the port box's DropDown event is wired to refresh its
		/// list.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SerialCommSettingsControl));
			this.labelBaudrate = new System.Windows.Forms.Label();
			this.labelPortName = new System.Windows.Forms.Label();
			this.labelDatabits = new System.Windows.Forms.Label();
			this.labelParity = new System.Windows.Forms.Label();
			this.labelStopbits = new System.Windows.Forms.Label();
			this.comboboxPortName = new System.Windows.Forms.ComboBox();
			this.comboboxBaudrate = new System.Windows.Forms.ComboBox();
			this.comboboxDatabits = new System.Windows.Forms.ComboBox();
			this.comboboxParity = new System.Windows.Forms.ComboBox();
			this.comboboxStopbits = new System.Windows.Forms.ComboBox();
			this.comboboxHandshake = new System.Windows.Forms.ComboBox();
			this.labelHandshake = new System.Windows.Forms.Label();
			this.labelName = new System.Windows.Forms.Label();
			this.textboxName = new System.Windows.Forms.TextBox();
			this.checkboxDTR = new System.Windows.Forms.CheckBox();
			this.checkboxRTS = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// labelBaudrate
			// 
			resources.ApplyResources(this.labelBaudrate, "labelBaudrate");
			this.labelBaudrate.Name = "labelBaudrate";
			// 
			// labelPortName
			// 
			resources.ApplyResources(this.labelPortName, "labelPortName");
			this.labelPortName.Name = "labelPortName";
			// 
			// labelDatabits
			// 
			resources.ApplyResources(this.labelDatabits, "labelDatabits");
			this.labelDatabits.Name = "labelDatabits";
			// 
			// labelParity
			// 
			resources.ApplyResources(this.labelParity, "labelParity");
			this.labelParity.Name = "labelParity";
			// 
			// labelStopbits
			// 
			resources.ApplyResources(this.labelStopbits, "labelStopbits");
			this.labelStopbits.Name = "labelStopbits";
			// 
			// comboboxPortName
			// 
			this.comboboxPortName.DropDownWidth = 350;
			this.comboboxPortName.FormattingEnabled = true;
			resources.ApplyResources(this.comboboxPortName, "comboboxPortName");
			this.comboboxPortName.Name = "comboboxPortName";
			this.comboboxPortName.DropDown += new System.EventHandler(this.comboboxPortName_DropDown);
			// 
			// comboboxBaudrate
			// 
			this.comboboxBaudrate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboboxBaudrate.FormattingEnabled = true;
			resources.ApplyResources(this.comboboxBaudrate, "comboboxBaudrate");
			this.comboboxBaudrate.Name = "comboboxBaudrate";
			// 
			// comboboxDatabits
			// 
			this.comboboxDatabits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboboxDatabits.FormattingEnabled = true;
			resources.ApplyResources(this.comboboxDatabits, "comboboxDatabits");
			this.comboboxDatabits.Name = "comboboxDatabits";
			// 
			// comboboxParity
			// 
			this.comboboxParity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboboxParity.FormattingEnabled = true;
			resources.ApplyResources(this.comboboxParity, "comboboxParity");
			this.comboboxParity.Name = "comboboxParity";
			// 
			// comboboxStopbits
			// 
			this.comboboxStopbits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboboxStopbits.FormattingEnabled = true;
			resources.ApplyResources(this.comboboxStopbits, "comboboxStopbits");
			this.comboboxStopbits.Name = "comboboxStopbits";
			// 
			// comboboxHandshake
			// 
			this.comboboxHandshake.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboboxHandshake.FormattingEnabled = true;
			resources.ApplyResources(this.comboboxHandshake, "comboboxHandshake");
			this.comboboxHandshake.Name = "comboboxHandshake";
			// 
			// labelHandshake
			// 
			resources.ApplyResources(this.labelHandshake, "labelHandshake");
			this.labelHandshake.Name = "labelHandshake";
			// 
			// labelName
			// 
			resources.ApplyResources(this.labelName, "labelName");
			this.labelName.Name = "labelName";
			// 
			// textboxName
			// 
			resources.ApplyResources(this.textboxName, "textboxName");
			this.textboxName.Name = "textboxName";
			// 
			// checkboxDTR
			// 
			resources.ApplyResources(this.checkboxDTR, "checkboxDTR");
			this.checkboxDTR.Name = "checkboxDTR";
			this.checkboxDTR.UseVisualStyleBackColor = true;
			// 
			// checkboxRTS
			// 
			resources.ApplyResources(this.checkboxRTS, "checkboxRTS");
			this.checkboxRTS.Name = "checkboxRTS";
			this.checkboxRTS.UseVisualStyleBackColor = true;
			// 
			// SerialCommSettingsControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.checkboxRTS);
			this.Controls.Add(this.checkboxDTR);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.textboxName);
			this.Controls.Add(this.labelPortName);
			this.Controls.Add(this.comboboxPortName);
			this.Controls.Add(this.labelBaudrate);
			this.Controls.Add(this.comboboxBaudrate);
			this.Controls.Add(this.labelDatabits);
			this.Controls.Add(this.comboboxDatabits);
			this.Controls.Add(this.labelParity);
			this.Controls.Add(this.comboboxParity);
			this.Controls.Add(this.labelStopbits);
			this.Controls.Add(this.comboboxStopbits);
			this.Controls.Add(this.labelHandshake);
			this.Controls.Add(this.comboboxHandshake);
			this.Name = "SerialCommSettingsControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
