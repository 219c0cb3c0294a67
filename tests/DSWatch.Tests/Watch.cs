using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;
using VSHost;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DSWatch.Tests
{
    /// <summary>Picks DataSet Quick Watch as a user does, in the stand-in host, and reads what it shows.</summary>
    public static class Watch
    {
        /// <summary>A data set "Shop" with tables Customer (2 rows) and Order (3 rows).</summary>
        public static DataSet Shop(DataSet data)
        {
            data.DataSetName = "Shop";
            DataTable customer = data.Tables.Add("Customer");
            customer.Columns.Add("Id", typeof(int));
            customer.Rows.Add(1);
            customer.Rows.Add(2);
            DataTable order = data.Tables.Add("Order");
            order.Columns.Add("OrderId", typeof(int));
            order.Columns.Add("Total", typeof(decimal));
            order.Rows.Add(10, 12.5m);
            order.Rows.Add(11, 7.25m);
            order.Rows.Add(12, 30m);
            return data;
        }

        /// <summary>Execs the command on the selection of a document, with the data set as local "ds";
        /// gives the watch window it opened, or null, and the message it showed, or null.</summary>
        public static DatasetWatchFrm Open(string document, string selection, DataSet data, out string message)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                form.Dispose();
            Host host = new Host(document, selection);
            host.Locals["ds"] = data;
            Connect addIn = new Connect();
            host.Load(addIn);
            host.CurrentMode = dbgDebugMode.dbgBreakMode;
            message = Closing(() => host.Exec(addIn, "DSWatch.Connect.DSWatchNode"));
            Application.DoEvents();
            return Application.OpenForms.OfType<DatasetWatchFrm>().SingleOrDefault();
        }

        /// <summary>Runs the action, closing the message box it shows; gives that box's text, or null.</summary>
        public static string Closing(Action action)
        {
            string text = null;
            using (Timer timer = new Timer())
            {
                timer.Interval = 50;
                timer.Tick += delegate
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                    if (box != null)
                    {
                        text = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
                        box.Close();
                    }
                };
                timer.Start();
                action();
            }
            return text;
        }

        public static T Find<T>(Control parent, string name = null) where T : Control
        {
            return Descendants(parent).OfType<T>().First(c => name == null || c.Name == name);
        }

        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control inner in Descendants(child))
                    yield return inner;
            }
        }
    }
}
