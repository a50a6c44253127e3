namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    using System;
    using ElvaVio.OfficeConnect.Common;
    using Jalvono.MAX.Common.Data;

    /// <summary>
    /// A rectangular range of a sheet to select, from its first to its last cell, optionally within a
    /// block of a document.
    /// </summary>
    [Serializable]
    public class RangeSelectionInfo
    {
        public RangeSelectionInfo(CellAddress startAddress, CellAddress endAddress, DetailBlockKey blockKey)
        {
            this.StartAddress = startAddress;
            this.EndAddress = endAddress;
            this.BlockKey = blockKey;
        }

        public CellAddress StartAddress { get; }

        public CellAddress EndAddress { get; }

        public DetailBlockKey BlockKey { get; }
    }
}
