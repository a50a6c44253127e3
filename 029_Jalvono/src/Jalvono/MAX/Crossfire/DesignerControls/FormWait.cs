/*
 * Shows a small status window with one auto-sized label, sized to fit its message. The Show
 * overloads can place it over a control, which is disabled until the form closes, show it unowned,
 * or show it owned by a window with optional centering. SetStatus picks the overload on the UI
 * thread and then pumps messages so the text repaints during long work.
 */
using System;
using System.Windows.Forms;
using Jalvono.MAX.Common.Data.Interfaces;

namespace Jalvono.MAX.Crossfire.DesignerControls
{
  internal static class ControlExtensions
  {
    /// <summary>
    /// Does nothing for a null or disposed control. From another thread it queues the action with
    /// BeginInvoke and returns without waiting; otherwise it runs the action inline.
    /// </summary>
    public static void SafeUICall(this System.Windows.Forms.Control control, System.Action codeToExecute)
    {
      if (control == null)
        return;
      if (control.IsDisposed == true)
        return;

      if (control.InvokeRequired)
      {
        control.BeginInvoke(codeToExecute);
      }
      else
      {
        codeToExecute();
      }
    }
  }

  public class FormWait : Form, IDisplayStatus
  {
    Control attachedControl = null;
    readonly IWin32Window attachedWindow = null;
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label lblMessage;
    private bool origCtrlEnabled = true;

    public FormWait()
    {
      InitializeComponent();
    }

    public string Message
    {
      get { return lblMessage.Text; }
      set { lblMessage.Text = value; }
    }

    public void Show(string message, System.Windows.Forms.Control ctrl)
    {
      Message = message;
      attachedControl = ctrl;
      // The label is AutoSize, so setting Message first lets the width follow the new text, plus
      // 20 pixels of margin on each side.
      this.Width = this.lblMessage.Width + (2 * 20);
      int x = ((attachedControl.Location.X + ctrl.Width) / 2) - (this.Width / 2);
      Int32 y = 20;  // Need to set a consistent y instead of centering it somewhere random.
      this.Location = attachedControl.PointToScreen(new System.Drawing.Point(x, y));
      if (Visible == false)
      {
        // The control's Enabled state is saved and the control disabled only on first show. Later
        // calls while visible only update the message, so the saved value is not overwritten with
        // false.
        Show(ctrl);
        origCtrlEnabled = attachedControl.Enabled;
        attachedControl.Enabled = false;
      }
      this.Refresh();
    }


    public void CloseWindow()
    {
      Close();
    }

    public void Show(string message)
    {
      Message = message;
      this.Width = this.lblMessage.Width + (2 * 20);
      if (Visible == false)
        Show();

      this.Refresh();
    }

    public void Show(System.Windows.Forms.IWin32Window  owner, string message, bool explicitlyCenterToParent)
    {
      Message = message;
      this.Width = this.lblMessage.Width + (2 * 20);
      if(Visible == false)
      {
        Show(owner);
        if(explicitlyCenterToParent == true)
        {
          this.CenterToParent();
        }
      }
    }

    public void Show(System.Windows.Forms.IWin32Window owner, string message)
    {
      Show(owner, message, false);
    }

    private void FormStatus_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (attachedControl != null)
      {
        attachedControl.Enabled = origCtrlEnabled;
      }
    }

    public void SetStatus(string msg)
    {
      this.SafeUICall(() =>
      {
        if (attachedControl != null)
          Show(msg, attachedControl);
        else if (attachedWindow != null)
          Show(attachedWindow, msg);
        else
          Show(msg);
      });
      // Pumps pending window messages so the status update can paint while the caller keeps
      // working.
      System.Windows.Forms.Application.DoEvents();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.lblMessage = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // lblMessage
      // 
      this.lblMessage.AutoSize = true;
      this.lblMessage.Location = new System.Drawing.Point(20, 28);
      this.lblMessage.Name = "lblMessage";
      this.lblMessage.Size = new System.Drawing.Size(148, 13);
      this.lblMessage.TabIndex = 0;
      this.lblMessage.Text = "Loading Extened Taxonomy...";
      this.lblMessage.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
      this.lblMessage.UseWaitCursor = true;
      // 
      // FormWait
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.PaleGoldenrod;
      this.ClientSize = new System.Drawing.Size(188, 68);
      this.ControlBox = false;
      this.Controls.Add(this.lblMessage);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Name = "FormWait";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.UseWaitCursor = true;
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormStatus_FormClosing);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
