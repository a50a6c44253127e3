using System.Windows.Forms;

using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Windows;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
  /// <summary>
  /// Client for report group user input.
  /// </summary>
  public class ReportGroupUserClient : DialogClient, IReportGroupUserClient
  {
    /// <summary>
    /// Gets break group input client
    /// </summary>
    /// <param name="userMessage">The user message.</param>
    /// <returns>BreakGroupPromptResponse</returns>
    public virtual BreakGroupPromptResponse GetBreakGroupPromptResponse(string userMessage)
    {
      // Yes means OK to all, No means OK for just this group, and Cancel (null) stops the
      // operation.
      bool? result = this.GetYesNoCancelInput(userMessage);
      if (result.HasValue)
      {
        return result.GetValueOrDefault() ? BreakGroupPromptResponse.OkToAll :
          BreakGroupPromptResponse.OkToJustThis;
      }

      return BreakGroupPromptResponse.Cancel;
    }
  }
}
