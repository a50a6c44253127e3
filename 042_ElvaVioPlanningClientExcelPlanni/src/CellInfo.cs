/*
 * Holds one column's cell settings (edit flag, class text, formula, note) as AccountInfo decodes
 * them, with value equality. Equals compares all four fields, using ordinal comparison for the
 * strings, and GetHashCode combines the same four fields. Because the properties are settable,
 * changing one after the object is used as a hash key changes its hash.
 */
using System;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client.ExcelPlanning
{
    public class CellInfo : IEquatable<CellInfo>
    {
        public bool IsEditable { get; set; } = true;

        public string ClassAttributes { get; set; }

        public string Formula { get; set; }

        public string Note { get; set; }

        public override int GetHashCode()
        {
            return GeneralUtility.CombineHashCodes(IsEditable, ClassAttributes, Formula, Note);
        }

        public override bool Equals(object obj)
        {
            CellInfo other = obj as CellInfo;
            return other != null && other != null && Equals(other);
        }

        public bool Equals(CellInfo other)
        {
            if (other == null)
            {
                return false;
            }

            return IsEditable == other.IsEditable &&
                string.Equals(ClassAttributes, other.ClassAttributes, StringComparison.Ordinal) &&
                string.Equals(Formula, other.Formula, StringComparison.Ordinal) &&
                string.Equals(Note, other.Note, StringComparison.Ordinal);
        }
    }
}
