/*
 * Describes one export format with its format value, a display name and a file filter string. A
 * derived class supplies these once through the constructor, and they are read-only afterwards.
 */
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using Jalvono.MAX.Common.Data;

namespace Jalvono.MAX.Crossfire.DesignerControls.FolioExport.Exporters
{
	public abstract class ExporterBase
	{
		/// <summary>
		/// The name parameter comes before the filter, so derived classes must pass the arguments
		/// in that order.
		/// </summary>
		protected ExporterBase(FolioExportFormat format, string formatName, string formatFilter)
		{
			this.ExportFormat = format;
			this.FileFormatFilter = formatFilter;
			this.FormatFriendlyName = formatName;
		}

		public FolioExportFormat ExportFormat { get; private set; }
		public string FormatFriendlyName { get; private set; }
		public string FileFormatFilter { get; private set; }
	}
}
