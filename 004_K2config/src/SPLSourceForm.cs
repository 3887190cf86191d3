using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Evrivik.Classes;
using Evrivik.Protocols;
using Evrivik.SPL.ASM;
using WeifenLuo.WinFormsUI.Docking;

namespace K2config
{
    /// <summary>
    /// The editor of an SPL source read from the device. File > Save to device compiles it and writes
    /// the program (code and resources) and its zipped source back to the device beside the source's
    /// file; a source that does not compile is refused with its errors and their lines.
    /// </summary>
    public class SPLSourceForm : BaseForm, IDeviceSaveableForm
    {
        private readonly TextBox textbox = new TextBox { Multiline = true, AcceptsReturn = true, AcceptsTab = true, WordWrap = false, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9f) };
        private SPLSourceInformation information;

        public SPLSourceForm()
        {
            this.DockAreas = DockAreas.Document;
            this.Size = new Size(640, 480);
            this.Controls.Add(this.textbox);
        }

        internal SPLSourceForm(SPLSourceInformation information)
            : this()
        {
            this.information = information;
            this.Text = string.Format(Strings.FormTextWithConnection, information.Name, information.List.Connection.Text);
            this.textbox.Text = information.Text;
            information.List.SourceChanged += List_SourceChanged;
        }

        /// <summary>Nothing is restored at the next start: the source comes from its connection.</summary>
        public override bool LoadSettings(Settings settings)
        {
            return false;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (this.information != null)
                this.information.List.SourceChanged -= List_SourceChanged;
            base.OnFormClosed(e);
        }

        /// <summary>The source was read again or written: the editor shows it.</summary>
        private void List_SourceChanged(object sender, SPLSourceChangedArgs e)
        {
            if (e.Information == this.information)
                this.textbox.Text = this.information.Text;
        }

        private Connection Connection
        {
            get { return this.information != null ? this.information.List.Connection : null; }
        }

        public bool IsDeviceSaveable
        {
            get { return Connection != null && Connection.State == ConnectionState.Connected && AccessRightsChecker.HasSPLEdit(ActiveConnectionsForm.Instance.GetAccessRight(Connection).AccessRight); }
        }

        /// <summary>Compiles the source as edited; the program, then its zipped source, go to the device.</summary>
        public void DeviceSave()
        {
            File.WriteAllBytes(this.information.LocalFilename, Encoding.Default.GetBytes(this.textbox.Text));
            Compiler compiler = new Compiler { Filename = this.information.LocalFilename };
            bool compiled;
            using (FileStream source = File.OpenRead(this.information.LocalFilename))
                compiled = compiler.Compile(source);
            if (!compiled)
            {
                string errors = string.Join(Environment.NewLine, compiler.Errors.Messages.Where(m => m.Type == MessageType.Error).Select(m => string.Format(Strings.CompileError_Format, m.Line, m.Text)));
                MessageBox.Show(this, errors, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            string remote = this.information.RemoteFilename;
            BinaryBuffer zippedSource = compiler.ZippedSource;
            Write(Path.ChangeExtension(remote, Compiler.CodeFileExtension), compiler.Code, delegate
            {
                Write(Path.ChangeExtension(remote, Compiler.ResourceFileExtension), compiler.Resource, delegate
                {
                    Write(remote, zippedSource, delegate
                    {
                        this.information.List.Merge(remote, zippedSource, Path.GetDirectoryName(this.information.LocalFilename));
                        MessageBox.Show(this, string.Format(Strings.ActionDone_Format, this.Text), Strings.OK, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    });
                });
            });
        }

        /// <summary>Writes a file of the device; done runs on the window's thread once it is written, an error is shown.</summary>
        private void Write(string remote, BinaryBuffer data, MethodInvoker done)
        {
            EvrivikAction action = Connection.CreateWriteServiceBinaryAction(PacketL7.IOA_FileTransfer, remote, data.ToArray());
            ActiveConnectionsForm.RunAction(this, action, delegate(EvrivikAction completed)
            {
                if (completed.State == ActionState.CompletedOK && completed.ErrorCode == 0)
                    done();
                else
                    MessageBox.Show(this, string.Format(Strings.ActionFailed_Format, remote, completed.ErrorMessage), Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            });
        }
    }
}
