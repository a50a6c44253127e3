using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Common;

namespace Jalvono.MAX.Common.Data.Folio
{
    /// <summary>
    /// The noteblock of a document (its one block of tagged text) and the detail blocks tagged in it.
    /// </summary>
    [Serializable]
    public class NoteblockInfo : ICloneable
    {
        /// <summary>
        /// The id of the noteblock of a document, under which a sheet keeps its noteblock.
        /// </summary>
        public const string Id = "DocumentNoteBlock";

        public NoteblockInfo()
        {
        }

        protected NoteblockInfo(NoteblockInfo copy)
        {
            this.SheetName = copy.SheetName;
            foreach (var block in copy.DetailLevelBlocks)
            {
                this.DetailLevelBlocks[block.Key] = (DetailBlock)block.Value.Clone();
            }
        }

        public string SheetName { get; set; }

        /// <summary>
        /// The detail blocks of the noteblock by their block id.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, DetailBlock> DetailLevelBlocks { get; } = new Dictionary<string, DetailBlock>();

        /// <summary>
        /// The detail blocks, for serialization.
        /// </summary>
        [XmlArray("DetailLevelBlocks")]
        public DetailBlock[] SerializedDetailLevelBlocks
        {
            get
            {
                return this.DetailLevelBlocks.Values.ToArray();
            }

            set
            {
                this.DetailLevelBlocks.Clear();
                foreach (var block in value ?? new DetailBlock[0])
                {
                    this.DetailLevelBlocks[block.BlockId] = block;
                }
            }
        }

        /// <summary>
        /// Returns every nugget of the noteblock by its region: the block it tags and its cell within
        /// the block.
        /// </summary>
        public Dictionary<RegionKey, DocumentNuggetFolioCache> GetAllMarkupByRegion()
        {
            var result = new Dictionary<RegionKey, DocumentNuggetFolioCache>();
            foreach (var block in this.DetailLevelBlocks.Values)
            {
                foreach (var nugget in block.GetAllNFCs())
                {
                    var blockKey = new DetailBlockKey
                    {
                        NoteblockId = Id,
                        DetailBlockId = block.BlockId,
                        DetailCellAddress = ReferenceEquals(nugget, block.MyNuggetFolioCache) ? CellAddress.Empty : new CellAddress(nugget.Row, nugget.Column)
                    };

                    result[new RegionKey(blockKey, this.SheetName) { MyCellAddress = blockKey.DetailCellAddress }] = nugget;
                }
            }

            return result;
        }

        public object Clone()
        {
            return new NoteblockInfo(this);
        }
    }
}
