using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto.Properties.Resources", typeof(Resources).Assembly);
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
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string used when all element types are in use as parameters.
        /// </summary>
        internal static string AllElementTypesInUseAsParameters {
            get {
                return ResourceManager.GetString("AllElementTypesInUseAsParameters", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string for the Excel task pane title.
        /// </summary>
        internal static string ExcelTaskPaneTitle {
            get {
                return ResourceManager.GetString("ExcelTaskPaneTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Find &amp; Replace.
        /// </summary>
        internal static string FindReplaceTaskPaneName {
            get {
                return ResourceManager.GetString("FindReplaceTaskPaneName", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Manage Groups.
        /// </summary>
        internal static string ManageGroupsTaskPaneName {
            get {
                return ResourceManager.GetString("ManageGroupsTaskPaneName", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to {0} - {1}.
        /// </summary>
        internal static string TaskPaneTitleFormat {
            get {
                return ResourceManager.GetString("TaskPaneTitleFormat", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Shows the selections made for grids or controls that have been added to this document..
        /// </summary>
        internal static string WorksheetFiltersDescriptionText {
            get {
                return ResourceManager.GetString("WorksheetFiltersDescriptionText", resourceCulture);
            }
        }
    }
}
