using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DeviceStandIn;
using Evrivik.Classes;
using Evrivik.Config5;
using Evrivik.Devices;
using Evrivik.Protocols;
using K2config;
using Xunit;
using static Evrivik.Tests.K2configUi;

namespace Evrivik.Tests
{
    /// <summary>Tests through the connections window as the main window opens it, connected to the device stand-in.</summary>
    public abstract class ConnectionsWindowTests : IDisposable
    {
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "k2config-window-test-" + Guid.NewGuid().ToString("N"));
        protected ActiveConnectionsForm form;
        protected Connection connection;

        protected ConnectionsWindowTests()
        {
            Directory.CreateDirectory(dir);
            MainForm.SettingsFolder = dir;
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>Opens the main window and connects to the stand-in as the TCP dialog does; the test runs on the window thread once logged in.</summary>
        protected void WithDevice(Device device, Action test, string password = "1234")
        {
            device.Start(0);
            RunSta(() =>
            {
                using (MainForm main = new MainForm())
                {
                    main.Show();
                    form = ActiveConnectionsForm.Instance;
                    connection = form.Connect(new TcpCommSettings { Address = "127.0.0.1", Port = device.Port, UserName = "1", Password = password });
                    if (password == device.Password)
                        Assert.True(WaitFor(() => Tree.Nodes.Count == 1 && Tree.Nodes[0].Nodes.Count > 0), "not logged in");
                    test();
                    main.Close();
                }
            });
        }

        protected System.Windows.Forms.TreeView Tree
        {
            get { return Field<System.Windows.Forms.TreeView>(form, "treeviewConnections"); }
        }

        protected TreeNode Part(string name)
        {
            string text = K2configStrings("Node_" + name);
            return Tree.Nodes[0].Nodes.Cast<TreeNode>().SingleOrDefault(n => n.Text == text);
        }

        /// <summary>Selects the node and opens its menu as a right click does; the item, as the menu offers it.</summary>
        protected ToolStripMenuItem Item(TreeNode node, string item)
        {
            Tree.SelectedNode = node;
            node.ContextMenuStrip.Show(Tree, 0, 0);
            node.ContextMenuStrip.Close();
            return Field<ToolStripMenuItem>(form, item);
        }

        /// <summary>Clicks the item of the part's menu and gives the message it ends with (answered with answer where it asks).</summary>
        protected string Click(TreeNode node, string item, DialogResult answer = DialogResult.OK)
        {
            string text = null;
            if (answer != DialogResult.OK)
                OnMessageBox(t => OnMessageBox(r => text = r), answer);
            else
                OnMessageBox(t => text = t);
            ToolStripMenuItem menuitem = Item(node, item);
            Assert.True(menuitem.Enabled, item + " is not offered");
            menuitem.PerformClick();
            Assert.True(WaitFor(() => text != null), item + " showed nothing");
            return text;
        }

        protected string ItemText(string item)
        {
            return Field<ToolStripMenuItem>(form, item).Text.TrimEnd('.');
        }

        /// <summary>A configuration binary of the database's definition: the RTU and the data points (id, caption, data type, archiving).</summary>
        protected static byte[] ConfigurationBinary(params object[] points)
        {
            Configuration configuration = new Configuration(Globals.GetConfDefinition(ConfDefinition.EldarixConfiguration));
            Set(configuration.AddObject(Eldarix.SectionRTUAddress, 1), "1", "Station", "ST", "127.0.0.1");
            for (int i = 0; i < points.Length; i += 4)
                Set(configuration.AddObject(Eldarix.SectionDatapointsAddress, 1), points[i], points[i + 1], "P" + i, points[i + 2], points[i + 3], "0", "1", string.Empty);
            return configuration.ToBinary();
        }

        protected static void Set(ConfObject obj, params object[] values)
        {
            for (int i = 0; i < values.Length; i++)
                obj.Values[obj.Item.OrderedParameters[i].Id].SetValue(values[i]);
        }

        /// <summary>Raises a protected event method of a control, as the user's mouse or a drop does.</summary>
        protected static void Raise(Control control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }
    }
}
