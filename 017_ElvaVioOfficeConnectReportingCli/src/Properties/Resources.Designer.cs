namespace ElvaVio.OfficeConnect.Reporting.Clients.Properties
{
   [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
   [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
   [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
   public class Resources {
      
      private static global::System.Resources.ResourceManager resourceMan;
      
      private static global::System.Globalization.CultureInfo resourceCulture;
      
      [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
      internal Resources() {
      }
      
      /// <summary>
      ///   Returns the cached ResourceManager instance used by this class.
      /// </summary>
      [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
      public static global::System.Resources.ResourceManager ResourceManager {
         get {
            if (object.ReferenceEquals(resourceMan, null)) {
               global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ElvaVio.OfficeConnect.Reporting.Clients.Properties.Resources", typeof(Resources).Assembly);
               resourceMan = temp;
            }
            return resourceMan;
         }
      }
      
      /// <summary>
      ///   Overrides the current thread's CurrentUICulture property for all
      ///   resource lookups using this strongly typed resource class.
      /// </summary>
      [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
      public static global::System.Globalization.CultureInfo Culture {
         get {
            return resourceCulture;
         }
         set {
            resourceCulture = value;
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Append.
      /// </summary>
      public static string AppendButtonLabel {
         get {
            return ResourceManager.GetString("AppendButtonLabel", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Apply to all selected cells.
      /// </summary>
      public static string ApplyToMultipleCellsMessage {
         get {
            return ResourceManager.GetString("ApplyToMultipleCellsMessage", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Apply to selected cell.
      /// </summary>
      public static string ApplyToSingleCellMessage {
         get {
            return ResourceManager.GetString("ApplyToSingleCellMessage", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to No label.
      /// </summary>
      public static string AttributeValueTypeNo {
         get {
            return ResourceManager.GetString("AttributeValueTypeNo", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Not defined.
      /// </summary>
      public static string AttributeValueTypeUndefined {
         get {
            return ResourceManager.GetString("AttributeValueTypeUndefined", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Label.
      /// </summary>
      public static string AttributeValueTypeYes {
         get {
            return ResourceManager.GetString("AttributeValueTypeYes", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Recalculation of the sheet will break the group.
      /// </summary>
      public static string BreakOrKeepReportGroupMessage {
         get {
            return ResourceManager.GetString("BreakOrKeepReportGroupMessage", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Replace element in cells.
      /// </summary>
      public static string CanReplaceElementInCells {
         get {
            return ResourceManager.GetString("CanReplaceElementInCells", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Replace element in columns.
      /// </summary>
      public static string CanReplaceElementInColumns {
         get {
            return ResourceManager.GetString("CanReplaceElementInColumns", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Replace element in rows.
      /// </summary>
      public static string CanReplaceElementInRows {
         get {
            return ResourceManager.GetString("CanReplaceElementInRows", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Cell.
      /// </summary>
      public static string CellButtonLabel {
         get {
            return ResourceManager.GetString("CellButtonLabel", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to :.
      /// </summary>
      public static string ColonSeparator {
         get {
            return ResourceManager.GetString("ColonSeparator", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Column.
      /// </summary>
      public static string ColumnButtonLabel {
         get {
            return ResourceManager.GetString("ColumnButtonLabel", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to ,.
      /// </summary>
      public static string CommaSeparator {
         get {
            return ResourceManager.GetString("CommaSeparator", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Opened data instance and connected data instance have different base adapters, for example one is remote and the other is local.		.
      /// </summary>
      public static string DifferentAdapterMessage {
         get {
            return ResourceManager.GetString("DifferentAdapterMessage", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Opened data instance and connected data instance are different cloud instances.
      /// </summary>
      public static string DifferentInstanceMessage {
         get {
            return ResourceManager.GetString("DifferentInstanceMessage", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to &lt;!DOCTYPE html&gt;&lt;html&gt;...{{DocumentInfo}}&lt;h3&gt;Sheets&lt;/h3&gt;{{Sheets}}&lt;/body&gt;&lt;/html&gt;.
      /// </summary>
      public static string DocumentInfoTemplate {
         get {
            return ResourceManager.GetString("DocumentInfoTemplate", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to The file &apos;{0}&apos; contains a report definition that was created by an older version of CPM Spreadsheet Reporting and cannot be handled by the current version..
      /// </summary>
      public static string FileVersionNotSupported {
         get {
            return ResourceManager.GetString("FileVersionNotSupported", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to &apos;{0}&apos; replaces {1} to create group &apos;{2}&apos;.
      /// </summary>
      public static string GroupItemDescription {
         get {
            return ResourceManager.GetString("GroupItemDescription", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Hide column with all zeros.
      /// </summary>
      public static string HideColumnWithAllZeros {
         get {
            return ResourceManager.GetString("HideColumnWithAllZeros", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Hide column with no data.
      /// </summary>
      public static string HideColumnWithNoData {
         get {
            return ResourceManager.GetString("HideColumnWithNoData", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Hide row with all zeros.
      /// </summary>
      public static string HideRowWithAllZeros {
         get {
            return ResourceManager.GetString("HideRowWithAllZeros", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Hide row with no data.
      /// </summary>
      public static string HideRowWithNoData {
         get {
            return ResourceManager.GetString("HideRowWithNoData", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Invalid #ReportDate() replaced.
      /// </summary>
      public static string InvalidReportDateReplaced {
         get {
            return ResourceManager.GetString("InvalidReportDateReplaced", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Not refreshed..
      /// </summary>
      public static string LabelTextBookNotRefreshed {
         get {
            return ResourceManager.GetString("LabelTextBookNotRefreshed", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Sheet Current.
      /// </summary>
      public static string LabelTextCurrent {
         get {
            return ResourceManager.GetString("LabelTextCurrent", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Sheet not current!.
      /// </summary>
      public static string LabelTextNotCurrent {
         get {
            return ResourceManager.GetString("LabelTextNotCurrent", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Last refreshed at {0}.
      /// </summary>
      public static string LabelTextSheetRefreshTime {
         get {
            return ResourceManager.GetString("LabelTextSheetRefreshTime", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to The Protected Cells sheet is protected. Unlock it to import a report definition.
      /// </summary>
      public static string LocationMapProtected {
         get {
            return ResourceManager.GetString("LocationMapProtected", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Replace element in cells.
      /// </summary>
      public static string MustReplaceElementInCells {
         get {
            return ResourceManager.GetString("MustReplaceElementInCells", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Replace element in columns.
      /// </summary>
      public static string MustReplaceElementInColumns {
         get {
            return ResourceManager.GetString("MustReplaceElementInColumns", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Replace element in rows.
      /// </summary>
      public static string MustReplaceElementInRows {
         get {
            return ResourceManager.GetString("MustReplaceElementInRows", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Replace.
      /// </summary>
      public static string ReplaceButtonLabel {
         get {
            return ResourceManager.GetString("ReplaceButtonLabel", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to The report file &apos;{0}&apos; contains a definition that was created by a newer version of CPM Spreadsheet Reporting and cannot be handled by the current version.
      /// </summary>
      public static string ReportDefinitionVersionInvalid {
         get {
            return ResourceManager.GetString("ReportDefinitionVersionInvalid", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to {1} - ({0}).
      /// </summary>
      public static string ReportElementLabelTextFormat {
         get {
            return ResourceManager.GetString("ReportElementLabelTextFormat", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Book.
      /// </summary>
      public static string ReviewBookNodeName {
         get {
            return ResourceManager.GetString("ReviewBookNodeName", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Cell.
      /// </summary>
      public static string ReviewCellNodeName {
         get {
            return ResourceManager.GetString("ReviewCellNodeName", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to {0}: {1}.
      /// </summary>
      public static string ReviewDisplayFormat {
         get {
            return ResourceManager.GetString("ReviewDisplayFormat", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Label Expression.
      /// </summary>
      public static string ReviewLabelDefinition {
         get {
            return ResourceManager.GetString("ReviewLabelDefinition", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Label Not Displayed.
      /// </summary>
      public static string ReviewLabelSuppression {
         get {
            return ResourceManager.GetString("ReviewLabelSuppression", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Net.
      /// </summary>
      public static string ReviewNetNodeName {
         get {
            return ResourceManager.GetString("ReviewNetNodeName", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Hub Value.
      /// </summary>
      public static string ReviewSetValuesEditableFieldName {
         get {
            return ResourceManager.GetString("ReviewSetValuesEditableFieldName", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Expression string.
      /// </summary>
      public static string ReviewSetValuesEditableValue {
         get {
            return ResourceManager.GetString("ReviewSetValuesEditableValue", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Set Values.
      /// </summary>
      public static string ReviewSetValuesNodeName {
         get {
            return ResourceManager.GetString("ReviewSetValuesNodeName", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Expression value.
      /// </summary>
      public static string ReviewSetValuesNotEditableValue {
         get {
            return ResourceManager.GetString("ReviewSetValuesNotEditableValue", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Sheet.
      /// </summary>
      public static string ReviewSheetNodeName {
         get {
            return ResourceManager.GetString("ReviewSheetNodeName", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Actual value.
      /// </summary>
      public static string ReviewSuppressRounding {
         get {
            return ResourceManager.GetString("ReviewSuppressRounding", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to User.
      /// </summary>
      public static string ReviewUserDefaultNodeName {
         get {
            return ResourceManager.GetString("ReviewUserDefaultNodeName", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Row.
      /// </summary>
      public static string RowButtonLabel {
         get {
            return ResourceManager.GetString("RowButtonLabel", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Book has been marked as Final. You cannot make any changes to the file. 
      ///Uncheck the Final box on the Properties page of the Excel file to make changes..
      /// </summary>
      public static string WorkbookMarkedAsFinal {
         get {
            return ResourceManager.GetString("WorkbookMarkedAsFinal", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Looks up a localized string similar to Hidden protected sheets are required for Smart Add-in to function properly. Unlock cells and remember password to unprotect the sheets.
      /// </summary>
      public static string WorkbookStructureProtected {
         get {
            return ResourceManager.GetString("WorkbookStructureProtected", resourceCulture);
         }
      }
   }
}
