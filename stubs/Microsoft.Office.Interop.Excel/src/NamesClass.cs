// Stand-in for the defined names of an Excel worksheet (Microsoft.Office.Interop.Excel). Excel is
// a host program and cannot run here; this class keeps a worksheet's names in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Names"/>.
    /// </summary>
    public class NamesClass : Names
    {
        private readonly WorksheetClass worksheet;
        private readonly List<NameClass> names = new List<NameClass>();

        internal NamesClass(WorksheetClass worksheet)
        {
            this.worksheet = worksheet;
        }

        /// <inheritdoc />
        public int Count => this.names.Count;

        /// <inheritdoc />
        public Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null, object ShortcutKey = null, object Category = null, object NameLocal = null, object RefersToLocal = null, object CategoryLocal = null, object RefersToR1C1 = null, object RefersToR1C1Local = null)
        {
            string localName = Convert.ToString(Name, CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(localName))
            {
                throw new COMException("Exception from HRESULT: 0x800A03EC", A1Reference.GenericError);
            }

            RangeClass range = RefersTo as RangeClass ?? (RangeClass)this.worksheet.get_Range(Convert.ToString(RefersTo, CultureInfo.InvariantCulture).TrimStart('=').Split('!').Last());
            this.names.RemoveAll(n => string.Equals(n.LocalName, localName, StringComparison.OrdinalIgnoreCase));
            var name = new NameClass(this, localName, range);
            this.names.Add(name);
            return name;
        }

        /// <inheritdoc />
        public Name Item(object Index = null, object IndexLocal = null, object RefersTo = null)
        {
            if (Index is string text)
            {
                return this.Find(text) ?? throw new COMException("Exception from HRESULT: 0x800A03EC", A1Reference.GenericError);
            }

            return this.names[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1];
        }

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return this.names.ToArray().GetEnumerator();
        }

        /// <summary>
        /// Gets the areas of the range that a name of this sheet refers to, as the sheet's Range
        /// reads a name; null when the reference is no name of the sheet.
        /// </summary>
        /// <param name="reference">The name, alone or after the sheet's name and '!'.</param>
        internal List<RangeArea> Resolve(string reference)
        {
            return this.Find(reference)?.Range.Areas.ToList();
        }

        /// <summary>
        /// Forgets a deleted name.
        /// </summary>
        internal void Remove(NameClass name)
        {
            this.names.Remove(name);
        }

        private NameClass Find(string text)
        {
            string localName = text.Split('!').Last();
            return this.names.FirstOrDefault(n => string.Equals(n.LocalName, localName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
