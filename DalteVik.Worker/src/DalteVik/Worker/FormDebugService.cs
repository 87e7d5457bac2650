using System;
using System.Windows.Forms;

namespace DalteVik.Worker
{
    /// <summary>
    /// The window of a service run under the debugger: it shows the workers' status lines, and
    /// closing it stops the service.
    /// </summary>
    public class FormDebugService : Form
    {
        private readonly WorkerServiceBase _service;
        private readonly TextBox _status = new TextBox();

        public FormDebugService(WorkerServiceBase service)
        {
            _service = service;
            Text = service.ServiceName + " (debug)";
            Width = 640;
            Height = 400;
            _status.Multiline = true;
            _status.ReadOnly = true;
            _status.ScrollBars = ScrollBars.Vertical;
            _status.Dock = DockStyle.Fill;
            Controls.Add(_status);
            FormClosed += (sender, e) => _service.Stop();
        }

        /// <summary>
        /// Adds a status line; callable from any thread.
        /// </summary>
        public void UpdateStatusMethod(string status)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(UpdateStatusMethod), status);
                return;
            }
            _status.AppendText(DateTime.Now.ToString("HH:mm:ss") + " " + status + Environment.NewLine);
        }
    }
}
