/*
 * A progress window that shows status messages and lets the user cancel. Report passes each
 * message to SafeUICall, which runs Show, but only until cancellation is requested. The cancel
 * button first asks any subscribed CancelRichFormWait handler. Only when the handler returns true,
 * or none is subscribed, does the button cancel the token source, show the canceling text and
 * disable itself.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Briterel.Resources;

namespace Jalvono.MAX.Crossfire.DesignerControls.ProgressControls
{
	internal class ProgressFormWithCancel : Form, IProgress<ProgressStatus>
	{
		private readonly bool isModal;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label lblStepCount;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.Label progressLabel;

		public event CancelRichFormWait CancelRichFormWaitHandler;

		public ProgressFormWithCancel() : this(false) { }

		public CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();

		public ProgressFormWithCancel(bool isModal)
		{
			this.isModal = isModal;
			this.InitializeComponent();
		}

		public void Report(ProgressStatus value)
		{
			// Once cancellation is requested, later reports are dropped so the canceling text
			// stays on screen.
			if (!this.CancellationTokenSource.IsCancellationRequested)
			{
				this.SafeUICall(() =>
				{
					this.Show(value.Message);
				});
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing"><see langword="true" /> if managed resources should be disposed; otherwise, <see langword="false" />.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.CancellationTokenSource != null)
				{
					this.CancellationTokenSource.Dispose();
				}
				this.components?.Dispose();
			}
			base.Dispose(disposing);
		}

		private void OnCancelButtonClick(object sender, EventArgs e)
		{
			if (this.CancelRichFormWaitHandler != null)
			{
				// A false return refuses the cancel, leaving the token uncancelled and the button
				// enabled.
				if (!this.CancelRichFormWaitHandler(sender, e))
				{
					// Keeps a modal form open when the cancel is refused.
					this.DialogResult = System.Windows.Forms.DialogResult.None;
					return;
				}
			}
			this.CancellationTokenSource.Cancel();
			this.Show(Strings.Canceling);
			// Disabling the button stops a second click from running the cancel path again.
			this.cancelButton.Enabled = false;
		}

		public delegate bool CancelRichFormWait(object sender, EventArgs e);

		private void Show(string message)
		{
			// A report can arrive after the form has been disposed; in that case nothing is
			// written.
			if (this.IsDisposed)
			{
				return;
			}
			this.progressLabel.Text = message;

			// Only a modeless form makes itself visible here, on its first message; this method
			// never shows a modal form.
			if (!this.Visible && !this.isModal)
			{
				this.Show();
			}

			// Refresh forces an immediate repaint instead of waiting for the message loop.
			this.Refresh();
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressFormWithCancel));
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.cancelButton = new System.Windows.Forms.Button();
			this.lblStepCount = new System.Windows.Forms.Label();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.progressLabel = new System.Windows.Forms.Label();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// progressBar
			// 
			resources.ApplyResources(this.progressBar, "progressBar");
			this.progressBar.Name = "progressBar";
			this.progressBar.Step = 1;
			this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.OnCancelButtonClick);
			// 
			// lblStepCount
			// 
			resources.ApplyResources(this.lblStepCount, "lblStepCount");
			this.lblStepCount.Name = "lblStepCount";
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.progressBar, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.progressLabel, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.cancelButton, 0, 2);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// progressLabel
			// 
			resources.ApplyResources(this.progressLabel, "progressLabel");
			this.progressLabel.Name = "progressLabel";
			// 
			// ProgressFormWithCancel
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.CancelButton = this.cancelButton;
			this.ControlBox = false;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.lblStepCount);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "ProgressFormWithCancel";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
