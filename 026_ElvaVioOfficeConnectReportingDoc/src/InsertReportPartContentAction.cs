using System;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
	/// <summary>
	/// A reversible action that inserts a ReportPartContent at the specified location.
	/// </summary>
	public class InsertReportPartContentAction : ReversibleAction
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="content">The content to insert.</param>
		/// <param name="sheet">A <see cref="Sheet"/> instance.</param>
		/// <param name="location">The <see cref="Location"/> where to insert the content.</param>
		public InsertReportPartContentAction(IReportPartContent content, Sheet sheet, Location location)
		{
			Content = content ?? throw new ArgumentNullException(nameof(content));
			Sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
			Location = location ?? throw new ArgumentNullException(nameof(location));
		}

		/// <summary>
		/// The content to insert.
		/// </summary>
		public IReportPartContent Content { get; }

		/// <summary>
		/// The sheet that receives the content.
		/// </summary>
		public Sheet Sheet { get; }

		/// <summary>
		/// The location where the content will be inserted.
		/// </summary>
		public Location Location { get; }

		private bool addedDefinition;
		private bool addedPart;
		private IReportPartContent originalContent;

		/// <summary>
		/// Execute the underlying ActionBase for this command.
		/// </summary>
		/// <returns>A value indicating whether the action succeeded.</returns>
		protected override ActionResult ExecuteInternal()
		{
			var sheetDefinition = Sheet.GetDefinition<ReportSheetDefinition>();
			this.addedDefinition = sheetDefinition == null;
			if (this.addedDefinition)
			{
				sheetDefinition = new ReportSheetDefinition();
				Sheet.AddDefinition(sheetDefinition);
			}

			// Each location gets its own copy, as the same content may be inserted at several
			// locations. The content that was there is kept so Revert can put it back.
			var part = sheetDefinition.GetPart(Location);
			this.addedPart = part == null;
			this.originalContent = part?.Content?.DeepClone();
			sheetDefinition.UpdateOrCreatePart(Location, Content.DeepClone());
			return ActionResult.Success;
		}

		/// <summary>
		/// Reverts the any operations done by the Execute method.
		/// </summary>
		/// <returns>A value indicating whether the action succeeded.</returns>
		protected override ActionResult RevertInternal()
		{
			if (this.addedDefinition)
			{
				Sheet.RemoveDefinition<ReportSheetDefinition>();
				return ActionResult.Success;
			}

			var sheetDefinition = Sheet.GetDefinition<ReportSheetDefinition>();
			if (this.addedPart)
			{
				sheetDefinition?.RemovePart(Location);
			}
			else
			{
				var part = sheetDefinition?.GetPart(Location);
				if (part != null)
				{
					part.Content = this.originalContent;
				}
			}

			return ActionResult.Success;
		}
	}
}
