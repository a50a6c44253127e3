/*
 * Displays a progress dialog without a close button, whose bar and multiline status text are
 * updated by progress reports sent from any thread.
 */
using System;
using System.Windows.Forms;
using ElvaVio.Common;

namespace ElvaVio.Planning.ExcelAddIn
{
    public class RefreshProgressForm : Form, IProgress<ProgressStatus>
    {
        private ProgressBar progressBar;
        private TextBox statusLabel;

        internal RefreshProgressForm()
        {
            InitializeComponent();
        }

        public void Report(ProgressStatus value)
        {
            Action action = () =>
            {
                // The percentage must stay within the bar's default 0–100 range, or setting Value
                // throws.
                progressBar.Value = value.ProgressPercentage;
                statusLabel.Text = value.Message;
            };
            // Off the UI thread, BeginInvoke queues the update without blocking the reporter; on
            // the UI thread it runs at once.
            if (progressBar.InvokeRequired)
            {
                progressBar.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        private void InitializeComponent()
        {
            progressBar = new ProgressBar();
            statusLabel = new TextBox();
            SuspendLayout();
            // progressBar
            progressBar.Location = new System.Drawing.Point(12, 12);
            progressBar.Name = "progressBar";
            progressBar.Size = new System.Drawing.Size(783, 23);
            progressBar.Style = ProgressBarStyle.Continuous;
            progressBar.TabIndex = 5;
            // statusLabel
            statusLabel.BackColor = System.Drawing.SystemColors.Control;
            statusLabel.BorderStyle = BorderStyle.None;
            statusLabel.Location = new System.Drawing.Point(12, 41);
            statusLabel.Multiline = true;
            statusLabel.Name = "statusLabel";
            statusLabel.Size = new System.Drawing.Size(783, 31);
            statusLabel.TabIndex = 7;
            // RefreshProgressForm
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(807, 108);
            ControlBox = false;
            Controls.Add(statusLabel);
            Controls.Add(progressBar);
            Name = "RefreshProgressForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = Strings.CalendarUpgradeTitle;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
