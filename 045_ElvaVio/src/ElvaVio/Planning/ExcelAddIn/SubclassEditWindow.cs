/*
 * Mirrors keyboard focus on Excel's EXCEL6 window into the add-in's editMode flag.
 * ListenForEditMode finds that window under XLDESK and hands it, with SubClassProc, to a
 * NativeWindowEx, and Dispose releases it once.
 */
using System;

using ElvaVio.Common;
using ElvaVio.Common.Windows;

namespace ElvaVio.Planning.ExcelAddIn
{
  internal class SubclassEditWindow : IDisposable 
  {
    private readonly static IntPtr subClassId = new IntPtr(100);
    private const int WM_SETFOCUS = 7;
    private const int WM_KILLFOCUS = 8;

    private NativeWindowEx nativeWindow;
    private bool disposed = false;

    public void ListenForEditMode(IntPtr mainHWD)
    {
      // If either window is missing, only an error is logged and nativeWindow stays null.
      IntPtr tabStrip = NativeMethods.FindWindowEx(mainHWD, IntPtr.Zero, "XLDESK", null);
      if (tabStrip != IntPtr.Zero)
      {
        IntPtr host = NativeMethods.FindWindowEx(tabStrip, IntPtr.Zero, "EXCEL6", null);
        if (host != IntPtr.Zero)
        {
          this.nativeWindow = new NativeWindowEx(SubclassEditWindow.subClassId, host, this.SubClassProc);    
        }
        else
        {
          Logger.WriteError("Could not subclass EXCEL6 window main {0}", mainHWD.ToString());
        }
      }
      else
      {
        Logger.WriteError("Could not subclass XLDESK window main[{0}]", mainHWD.ToString());
      } 
    }

    public void Dispose()
    {
      Dispose(true);
    }

    private void Dispose(bool disposing)
    {
      if (disposed)
        return;

      if (disposing)
      {
        // Null-conditional because ListenForEditMode may have found no window or never run.
        this.nativeWindow?.Dispose();
      }

      disposed = true;
    }

    private Int32 SubClassProc(IntPtr hWnd, IntPtr Msg, IntPtr wParam, IntPtr lParam, IntPtr uIdSubclass, IntPtr dwRefData)
    {
      // Only the two focus messages change editMode; any other message leaves it unchanged.
      switch (Msg.ToInt32())
      {
        case WM_SETFOCUS:
           Globals.ThisAddIn.editMode = true;
          break;

        case WM_KILLFOCUS:
          Globals.ThisAddIn.editMode = false;
          break;
      }
      return 0;
    }
  }
}
