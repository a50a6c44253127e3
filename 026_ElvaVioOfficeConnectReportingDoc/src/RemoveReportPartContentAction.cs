using System;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	/// <summary>
	/// A reversible action that removes the ReportPartContent at the specified location.
	/// </summary>
	public class RemoveReportPartContentAction : ReversibleAction
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="sheet">A <see cref="Sheet"/> instance.</param>
		/// <param name="location">The <see cref="Location"/> where to remove the part.</param>
		public RemoveReportPartContentAction(Sheet sheet, Location location)
		{
			Sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
			Location = location ?? throw new ArgumentNullException(nameof(location));
		}

		/// <summary>
		/// The sheet containing the ReportPart to remove.
		/// </summary>
		public Sheet Sheet { get; }

		/// <summary>
		/// The location where the content will be removed.
		/// </summary>
		public Location Location { get; }

		/// <summary>
		/// Whether or not the action successfully removed the ReportPart.
		/// </summary>
		public bool WasPartRemoved { get; private set; }

		/// <summary>
		/// Execute the underlying ActionBase for this command.
		/// </summary>
		/// <returns>A value indicating whether the action succeeded.</returns>
		protected override ActionResult ExecuteInternal()
		{
			// A missing definition or missing content is reported as success with nothing done;
			// WasPartRemoved stays false.
			var sheetDefinition = Sheet.GetDefinition<ReportSheetDefinition>();
			if (sheetDefinition == null)
			{
				return ActionResult.Success;
			}
			var reportPart = sheetDefinition.GetPart(Location);
			if (reportPart?.Content == null)
			{
				return ActionResult.Success;
			}

			// A deep clone is kept before the part is removed, so Revert can restore the content
			// even if the old object is changed elsewhere.
			this.originalContent = reportPart.Content.DeepClone();
			sheetDefinition.RemovePart(this.Location);
			WasPartRemoved = true;
			return ActionResult.Success;
		}

		private IReportPartContent originalContent;

		/// <summary>
		/// Reverts the any operations done by the Execute method.
		/// </summary>
		/// <returns>A value indicating whether the action succeeded.</returns>
		protected override ActionResult RevertInternal()
		{
			// A null original content means Execute removed nothing, so there is nothing to
			// restore.
			if (this.originalContent == null)
			{
				return ActionResult.Success;
			}
			var sheetDefinition = Sheet.GetDefinition<ReportSheetDefinition>();
			if (sheetDefinition == null)
			{
				// If the sheet's report definition has disappeared since Execute, a new one is
				// created so the content can be put back.
				sheetDefinition = new ReportSheetDefinition();
				Sheet.AddDefinition(sheetDefinition);
			}
			sheetDefinition.AddPart(this.Location, this.originalContent);

			return ActionResult.Success;
		}
	}
}
