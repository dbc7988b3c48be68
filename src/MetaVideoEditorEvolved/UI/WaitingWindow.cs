/*
 * Marquee progress dialog that runs a given action on a background thread once shown and closes
 * itself when the action ends.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using mveEngine;

namespace MetaVideoEditorEvolved.UI
{
    public class WaitingWindow : Form
    {
        private readonly Action work;

        public WaitingWindow(Action work, string text)
        {
            this.work = work;
            this.Text = text;
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new System.Drawing.Size(300, 40);
            this.Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Dock = DockStyle.Fill });
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Work starts in OnShown so the dialog is visible first. The thread is a background
            // thread, so it does not keep the process alive on exit.
            new Thread(() =>
                {
                    try
                    {
                        this.work();
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged and swallowed, so the dialog closes whether the
                        // work succeeds or fails.
                        Logger.LoggerInstance.ReportException("Error in " + this.Text, ex);
                    }

                    // Close must run on the UI thread, so it is queued with BeginInvoke instead of
                    // being called from the worker.
                    this.BeginInvoke(new Action(this.Close));
                }) { IsBackground = true }.Start();
        }
    }
}
