using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DD.SysDev.Architecture;

namespace ATV32FunctionsTools
{
    /// <summary>
    /// Shows a "please wait" window, on its own thread, while a long operation runs.
    /// </summary>
    public class PleaseDialogBoxManager
    {
        private readonly string title;
        private Form waitWindow;
        private Thread windowThread;

        /// <param name="device">Device the operation runs on; its domain is the window title</param>
        public PleaseDialogBoxManager(DeviceBrick device)
        {
            title = device.Kernel.DomainId;
        }

        /// <summary>
        /// Opens the window and returns once it is shown.
        /// </summary>
        public void LaunchWaitDialogBox()
        {
            using (ManualResetEvent shown = new ManualResetEvent(false))
            {
                windowThread = new Thread(() =>
                {
                    waitWindow = new Form
                    {
                        Text = title,
                        FormBorderStyle = FormBorderStyle.FixedDialog,
                        ControlBox = false,
                        StartPosition = FormStartPosition.CenterScreen,
                        ClientSize = new Size(260, 60)
                    };
                    waitWindow.Controls.Add(new Label { Text = "Please wait...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
                    waitWindow.Shown += (sender, e) => shown.Set();
                    Application.Run(waitWindow);
                });
                windowThread.IsBackground = true;
                windowThread.Start();
                shown.WaitOne();
            }
        }

        /// <summary>
        /// Closes the window opened by LaunchWaitDialogBox.
        /// </summary>
        public void CloseWaitDialogBox()
        {
            if (waitWindow != null)
            {
                waitWindow.Invoke((MethodInvoker)waitWindow.Close);
                windowThread.Join();
                waitWindow = null;
            }
        }
    }
}
