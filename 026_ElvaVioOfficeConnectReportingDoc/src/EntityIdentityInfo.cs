/*
 * Describes one element identity chosen for an apply, with flags for grouping, selection and
 * limits per coordinate; the debugger shows it as element type name and Name.
 */
using System.Diagnostics;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    [DebuggerDisplay("{Identity.ElementType.Name}.{Name}")]
    public class EntityIdentityInfo
    {
        public ReportElementIdentity Identity { get; set; }
        public bool IsGroup { get; set; }
        public bool PreventMultiplePerCoordinate { get; set; }
        public bool IsSelectable { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Defaults to true, so an entity can be grouped unless this is cleared.
        /// </summary>
        public bool CanGroup { get; set; } = true;

        /// <summary>
        /// True only when the entity is selectable, is not itself a group, and CanGroup is set.
        /// </summary>
        public bool IsApplicableAsGroupElement => IsSelectable && !IsGroup && CanGroup;
    }
}
