using System;
using System.Windows;
using ElvaVio.Common.Windows;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using ElvaVio.OfficeConnect.Windows.Wpf;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
  /// <summary>
  /// Client for selection properties
  /// </summary>
  /// <seealso cref="ISelectionPropertiesClient" />
  public class SelectionPropertiesClient : ISelectionPropertiesClient
  {
    private readonly IWindowInfoProvider parentWindowInfoProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectionPropertiesClient"/> class.
    /// </summary>
    /// <param name="parentWindowInfoProvider">The parent window information provider.</param>
    public SelectionPropertiesClient(IWindowInfoProvider parentWindowInfoProvider)
    {
      this.parentWindowInfoProvider = parentWindowInfoProvider ?? throw new ArgumentNullException(nameof(parentWindowInfoProvider));
    }

    /// <summary>
    /// Shows the dialog.
    /// </summary>
    /// <param name="suppressRounding">The suppress rounding.</param>
    /// <param name="suppressNull">The suppress null.</param>
    /// <param name="suppressZero">The suppress zero.</param>
    /// <param name="locationType">Type of the location.</param>
    /// <returns>SelectionPropertiesDialogResponse</returns>
    public SelectionPropertiesDialogResponse ShowDialog(bool? suppressRounding, bool? suppressNull, bool? suppressZero, LocationType locationType)
    {
      var viewmodel = new SelectionPropertiesViewModel(suppressRounding, suppressNull, suppressZero, locationType);
      var window = new SelectionPropertiesWindow()
      {
        DataContext = viewmodel,
      };

      // The window is shown modally over the parent window handle from the provider.
      bool? result = window.ShowDialog(this.parentWindowInfoProvider.WindowHandle, true);

      // Returns null both when the dialog is cancelled and when it is accepted with no changes, so
      // callers cannot tell the two apart.
      return result.GetValueOrDefault() ? GenerateResponse(viewmodel) : null;
    }

    /// <summary>
    /// Generates the data transfer object from the view model.
    /// </summary>
    /// <returns>A SelectionPropertiesDialogResponse with the new settings, or null if the settings were unchanged.</returns>
    private static SelectionPropertiesDialogResponse GenerateResponse(SelectionPropertiesViewModel viewmodel)
    {
      // HasChanges lets a confirmed dialog with unchanged values be treated as a no-op.
      if (!viewmodel.HasChanges)
      {
        return null;
      }

      // Each value may be null, passed through from the view model unchanged.
      return new SelectionPropertiesDialogResponse(viewmodel.SuppressRounding, viewmodel.SuppressNull,
        viewmodel.SuppressZero);
    }
  }
}
