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
    }
}
