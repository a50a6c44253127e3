/*
 * Pairs a source sheet with an optional target name; the one-argument constructor leaves the name
 * null, while the two-argument constructor rejects a null or empty name.
 */
using ElvaVio.OfficeConnect.DocumentModel;
using System;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class CopyMoveSheetInfo
    {
        public Sheet SourceSheet { get; }
        /// <summary>
        /// Null only through the one-argument constructor, in which case Move keeps the source name
        /// and Copy throws.
        /// </summary>
        public string TargetSheetName { get; }

        public CopyMoveSheetInfo(Sheet sourceSheet)
        {
            this.SourceSheet = sourceSheet ?? throw new ArgumentNullException(nameof(sourceSheet));
        }

        public CopyMoveSheetInfo(Sheet sourceSheet, string targetSheetName) : this(sourceSheet)
        {
	        if (string.IsNullOrEmpty(targetSheetName))
	        {
		        throw new ArgumentException("Value can't be null or empty.");
			}

            this.TargetSheetName = targetSheetName;
        }
    }
}
