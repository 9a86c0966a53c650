using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ATV32SystemServices.Loader;
using HostStandIn;

namespace ATV32SystemServices.Tests
{
    /// <summary>
    /// Builds the host around the plug-in on the sample drive, or on a changed copy of it, and acts
    /// on the windows of the dialogs it shows.
    /// </summary>
    public static class TestHost
    {
        public static XDocument SampleDrive()
        {
            return XDocument.Load(Path.Combine(Path.GetDirectoryName(typeof(TestHost).Assembly.Location), "SampleDrive.xml"));
        }

        public static Host Build(XDocument drive = null, bool projectExists = true, string answers = "")
        {
            string file = Path.GetTempFileName();
            (drive ?? SampleDrive()).Save(file);
            Host host = Host.Build(typeof(LoaderGetProtocolID).Assembly, file, projectExists, new StringReader(answers), new StringWriter());
            File.Delete(file);
            return host;
        }

        /// <summary>
        /// Runs <paramref name="show"/>; <paramref name="act"/> runs on the window it opens, from a
        /// timer tick inside the modal loop of this thread.
        /// </summary>
        public static object[] OnWindow(Action<Form> act, Func<object[]> show)
        {
            Exception failure = null;
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                {
                    Form window = Application.OpenForms.Cast<Form>().LastOrDefault(f => !f.InvokeRequired);
                    if (window == null)
                    {
                        return;
                    }
                    timer.Stop();
                    try
                    {
                        act(window);
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                        window.Close();
                    }
                };
                timer.Start();
                object[] reply = show();
                if (failure != null)
                {
                    throw failure;
                }
                return reply;
            }
        }

        public static IEnumerable<Control> Controls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
        }

        public static void Click(Form window, string text)
        {
            Controls(window).OfType<Button>().Single(b => b.Text == text).PerformClick();
        }
    }
}
