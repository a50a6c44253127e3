using ElvaVio.Common;
using Jalvono.MAX.Client.DocumentInterface;
using Jalvono.MAX.Client.SessionManager;
using Jalvono.MAX.Crossfire.Data;
using System;
using System.Globalization;
using System.IO;

namespace Jalvono.MAX.Crossfire.Managers
{
    /// <summary>
    /// Manages a cache of temporary files, typically on a per template basis 
    /// such as the Template Tags, Notes, and History data per spreadsheet.
    ///
    /// These temp files are deleted whenever a new template is opened.
    /// </summary>
    public class LocalCacheMgr : ILocalCacheManager
    {
        /// <summary>
        /// Initialize the singleton
        /// </summary>
        private static LocalCacheMgr theMgr;
        
        /// <summary>
        /// Accessor to current singleton instances
        /// </summary>
        public static LocalCacheMgr TheMgr
        {
            // Created lazily on first access with no locking, so two threads reading this at once
            // for the first time could each build an instance.
            get
            {
                if (theMgr == null)
                {
                    theMgr = new LocalCacheMgr();
                }
                return theMgr;
            }
        }
        /// <summary>
        /// Accessor to current userName, only used to create temporary file names.
        /// </summary>
        public string CurrentUserName
        {
            get
            {
                // With no signed-in user this yields an empty string rather than null, so callers
                // can always concatenate it.
                if (SessionMgr.TheMgr.CurrentUser == null)
                {
                    return string.Empty;
                }

                return SessionMgr.TheMgr.CurrentUser.UserName;
            }
        }

        /// <summary>
        /// The base directory for the cached temporary files, if one exists.
        /// </summary>
        public string BaseDirectory { get; set; } = ElvaVio.OfficeConnect.Common.ProductInfo.LocalApplicationDataFolder;

        /// <summary>
        /// since we are making this a singleton, hide the constructor
        /// </summary>
        protected LocalCacheMgr()
        {
        }
       
        /// <summary>
        /// Convenience to downcast of the DocumentDataWrapper.
        /// </summary>
        public static DocumentData GetDocumentDataFromXml(string xmlDoc)
        {
            // Rejects both null and empty input before any stream is opened.
            if (string.IsNullOrEmpty(xmlDoc))
            {
                throw new ArgumentException("Value can't be null or empty", nameof(xmlDoc));
            }

            using (StringStream stringStream = new StringStream(xmlDoc))
            {
                var documentDataWrapper = DocumentDataWrapper.FromStream<Crossfire.Data.Document.WordDocumentData>(stringStream);
                // Returns null when the wrapper cannot be read, so callers must handle a null
                // result as well as the exception above.
                return documentDataWrapper?.Folio;
            }
        }

        /// <summary>
        /// Get a temporary file name adding suffix number as needed until we find a name that isn't used already
        /// </summary>
        /// <param name="nameWithoutExt">The name to use for the temp file</param>
        /// <param name="ext">The extension for the temp file</param>
        /// <returns>A collision free temporary file name</returns>
        public string FindTempFilename(string nameWithoutExt, string ext)
        {
            string dir = this.BaseDirectory;
            // An empty or null base directory falls back to the system temp location.
            if (string.IsNullOrEmpty(dir))
            {
                dir = TempDirectoryHelper.GetTempDirectory();
            }
            string fileName = Path.Combine(dir, nameWithoutExt + ext);

            // The bare name is tried first; numbering then starts at 2, e.g. "Notes.xml", then
            // "Notes2.xml", "Notes3.xml".
            int ii = 2;
            // Only checks existence; nothing reserves the name, so a file created between this
            // check and its use by the caller can still collide.
            while (File.Exists(fileName))
            {
                // Invariant culture keeps the suffix digits identical regardless of the user's
                // regional settings.
                fileName = Path.Combine(dir, nameWithoutExt + ii.ToString(CultureInfo.InvariantCulture) + ext);
                ii++;
            }

            return fileName;
        }

        private bool isAsposeWordInitialized;

        /// <summary>
        /// Set aspose.words and aspose.cells licenses
        /// </summary>
        public void InitializeAsposeLicense()
        {
            // Each licence is set at most once per instance; a failure before the flag is set
            // leaves it false so the next call retries.
            if (!isAsposeWordInitialized)
            {
                Aspose.Words.License license = new Aspose.Words.License();
                license.SetLicense("Aspose.Words.lic");

                isAsposeWordInitialized = true;
            }

            // Cells is handled independently of Words, so a Words licence failure that throws
            // prevents the Cells licence from being set in the same call.
            if (!isApsoseCellsInitialized)
            {
                Aspose.Cells.License license = new Aspose.Cells.License();
                license.SetLicense("Aspose.Cells.lic");

                isApsoseCellsInitialized = true;
            }
        }
        private bool isApsoseCellsInitialized;
    }
}
