using System;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// A set of constants used to define cell styles.
    /// </summary>
    [Flags]
    public enum CellStyles
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,
        /// <summary>
        /// Cell is actual.
        /// </summary>
        Actuals = 1,
        /// <summary>
        /// Cell is not editable.
        /// </summary>
        Locked = 2,
        /// <summary>
        /// Cell is an account rollup.
        /// </summary>
        Rollup = 4,
        /// <summary>
        /// Cell contains a formula.
        /// </summary>
        Formula = 8,
        /// <summary>
        /// Cell has changed, but not yet sent to the server.
        /// </summary>
        Dirty = 16,
        /// <summary>
        /// Cell has a note.
        /// </summary>
        NoteCell = 32,
        /// <summary>
        /// Cell contains invalid data. May be invalid indirectly (validation on server).
        /// </summary>
        Invalid = 64,
        /// <summary>
        /// Cell contains invalid data verified locally. Should not be sent to the server
        /// </summary>
        DirectlyInvalid = 128,
        /// <summary>
        /// Cell is a target version in the shadow model.
        /// </summary>
        ShadowVersion = 256,
        /// <summary>
        /// Cell is bolded.
        /// </summary>
        Bold = 512,
        /// <summary>
        /// Cell contains a percentage.
        /// </summary>
        Percentage = 1024
    }
}
