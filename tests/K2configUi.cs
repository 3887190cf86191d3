using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using K2config;
using Xunit;

namespace Evrivik.Tests
{
    /// <summary>What the K2config window tests share: a window thread, waiting while messages pump, the windows' own fields and dialogs.</summary>
    internal static class K2configUi
    {
        /// <summary>Runs the action on a window thread of its own and passes on what it throws.</summary>
        internal static void RunSta(Action action)
        {
            Exception error = null;
            Thread thread = new Thread(() => { try { action(); } catch (Exception ex) { error = ex; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(120000), "the window thread did not finish");
            if (error != null) throw new Exception("on the window thread", error);
        }

        /// <summary>Pumps messages until the condition holds or the time runs out.</summary>
        internal static bool WaitFor(Func<bool> condition, int milliseconds = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        internal static T Field<T>(object form, string name)
        {
            for (Type t = form.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) return (T)f.GetValue(form);
            }
            throw new MissingFieldException(name);
        }

        /// <summary>Runs the action once the first modal dialog of type T shows.</summary>
        internal static void OnDialog<T>(Action<T> action, Func<T, bool> which = null) where T : Form
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate
            {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(which ?? (f => true));
                if (dialog == null || !dialog.Visible) return;
                timer.Dispose();
                action(dialog);
            };
            timer.Start();
        }

        /// <summary>Closes the next message box that shows, so that the code that showed it goes on.</summary>
        internal static void CloseNextMessageBox()
        {
            OnDialog<Form>(box => box.Close(), box => box.GetType().Name == "MessageBoxForm");
        }

        internal static string K2configStrings(string name)
        {
            return (string)typeof(MainForm).Assembly.GetType("K2config.Strings").GetProperty(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
        }


        /// <summary>Answers the next message box: text gets what it says, and it closes with the answer.</summary>
        internal static void OnMessageBox(Action<string> text, DialogResult answer = DialogResult.OK)
        {
            OnDialog<Form>(box => { text(Field<string>(box, "msgbox_text")); box.DialogResult = answer; }, box => box.GetType().Name == "MessageBoxForm");
        }

        /// <summary>Fills the first text box of the next dialog with the given title and confirms it.</summary>
        internal static void OnInput(string title, string text)
        {
            OnDialog<Form>(form =>
            {
                AllControls(form).OfType<TextBox>().First().Text = text;
                AllControls(form).OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick();
            }, form => form.Text == title);
        }

        /// <summary>
        /// Picks the file in the file dialog when it shows. The dialog lists the file's folder first and
        /// takes the pick only once it has listed it (Mono lists a folder on another thread).
        /// </summary>
        internal static void OnFileDialog(FileDialog dialog, string fileName)
        {
            dialog.InitialDirectory = System.IO.Path.GetDirectoryName(fileName);
            int shown = 0;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                if (!Field<Form>(dialog, "form").Visible || ++shown < 10)
                    return;
                timer.Dispose();
                Field<ComboBox>(dialog, "fileNameComboBox").Text = System.IO.Path.GetFileName(fileName);
                Field<Button>(dialog, "openSaveButton").PerformClick();
            };
            timer.Start();
        }

        internal static System.Collections.Generic.IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                yield return control;
                foreach (Control child in AllControls(control))
                    yield return child;
            }
        }
    }
}
