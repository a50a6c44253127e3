/*
 * Holds a sheet content Guid fixed at construction. Get returns it, while Remove and Set always
 * throw NotSupportedException.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    class ReadOnlySheetContentId : ISheetContentId
    {
        private readonly Guid id;

        /// <summary>
        /// Always true, so callers can check this before calling Set or Remove.
        /// </summary>
        public bool IsReadOnly => true;

        public ReadOnlySheetContentId(Guid id)
        {
            this.id = id;
        }

        public Guid Get()
        {
            return id;
        }

        public void Remove()
        {
            throw new NotSupportedException("Can't remove read-only sheet content Id.");
        }

        public void Set(Guid id)
        {
            throw new NotSupportedException("Can't set read-only sheet content Id.");
        }
    }
}
