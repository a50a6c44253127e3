using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;

namespace Jalvono.MAX.Crossfire.Managers
{
    public class ReportRegion
    {
        private readonly TemplateRegion region;

        public ReportRegion(TemplateRegion region)
        {
            // A null region leaves the field null, and Count then reports 0.
            if (region == null) return;
            this.region = region;
        }

        /// <summary>
        /// Gives 0 when either the region or its list is null.
        /// </summary>
        public int Count => region?.MyRegions?.Count ?? 0;
    }
}

namespace Jalvono.MAX.Crossfire.Managers
{
    /// <summary>
    /// Mediator to interact with design template
    /// </summary>
    public class DesignTemplateInteractionManager
    {
        /// <summary>
        /// Design template
        /// </summary>
        private IDesignTemplate defaultDesignTemplate;

        /// <summary>
        /// Private constructor
        /// </summary>
        private DesignTemplateInteractionManager()
        {
        }

        /// <summary>
        /// Sets the default design template.
        /// </summary>
        /// <param name="designTemplate">design template</param>
        public void SetDefaultDesignTemplateTempCodeOnly(IDesignTemplate designTemplate)
        {
            // Replaces any template set earlier; nothing here checks for null.
            this.defaultDesignTemplate = designTemplate;
        }

        /// <summary>
        /// The single shared instance, created once and exposed because the constructor is private.
        /// </summary>
        public static DesignTemplateInteractionManager TheMgr { get; } = new DesignTemplateInteractionManager();
    }
}
