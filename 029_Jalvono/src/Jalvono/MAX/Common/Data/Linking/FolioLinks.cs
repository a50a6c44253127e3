namespace Jalvono.MAX.Common.Data.Linking
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Jalvono.MAX.Common.Data;

    /// <summary>
    /// This is the main structure for the Folio and Model links. It contains all information
    /// related to model and folio links and any link within a folio or model.
    /// </summary>
    [Serializable]
    public class FolioLinks : ICloneable
    {
        /// <summary>
        /// All the linked folio/model information.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        public List<LinkedFolioInfo> MyLinks = new List<LinkedFolioInfo>();

        /// <summary>
        /// Holds a snapshot of MyLinks only while binary serialization runs, because MyLinks is
        /// marked NonSerialized; it is null at all other times.
        /// </summary>
        private LinkedFolioInfo[] binarySerializationOnly = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="FolioLinks"/> class.
        /// </summary>
        public FolioLinks() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="FolioLinks"/> class.
        /// </summary>
        /// <param name="copy">The copy.</param>
        public FolioLinks(FolioLinks copy)
        {
            // Each LinkedFolioInfo is cloned, so changing the copy's links leaves the original
            // untouched.
            this.MyLinks = Utilities.CloneList<LinkedFolioInfo>(copy.MyLinks);
        }

        /// <summary>
        /// This is a hack to work around binarySerializaion limitations with List(T)
        /// </summary>
        /// <param name="context"></param>
        [System.Runtime.Serialization.OnSerializing]
        internal void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {
            // Copies the list into the serialized array field, because the list itself is skipped
            // by the binary formatter.
            this.binarySerializationOnly = this.MyLinks.ToArray();
        }

        /// <summary>
        /// This is a hack to work around binarySerializaion limitations with List(T)
        /// </summary>
        /// <param name="context"></param>
        [System.Runtime.Serialization.OnDeserialized]
        internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            // A stream with no array leaves MyLinks as the initializer's empty list rather than
            // null.
            if (this.binarySerializationOnly != null)
            {
                this.MyLinks = new List<LinkedFolioInfo>(this.binarySerializationOnly);
            }

            // Clears the snapshot so it does not keep a second reference to the links after
            // loading.
            this.binarySerializationOnly = null;
        }

        /// <summary>
        /// This is a special function to allow structure serialization
        /// </summary>
        public LinkedFolioInfo[] MyXMLSerOnly
        {
            get
            {
                // XML serialization goes through this array because MyLinks carries XmlIgnore, so
                // every link saved to XML passes through here.
                return this.MyLinks.ToArray();
            }

            set
            {
                // A null value throws here, since the List constructor rejects a null collection.
                this.MyLinks = new List<LinkedFolioInfo>(value);
            }
        }

        /// <summary>
        /// This sets the status of the block/link combo.
        /// </summary>
        /// <param name="dateLastUpdated">The date last updated.</param>
        /// <param name="message">The message.</param>
        /// <param name="destinationLinkId">The destination link id.</param>
        public void SetDestinationStatus(DateTime dateLastUpdated, string message, Guid destinationLinkId)
        {
            foreach (var link in this.MyLinks)
            {
                // SingleOrDefault throws if one folio link holds two destinations with the same
                // id, so destination ids must be unique within a link.
                var dest = link.DestinationLinks.SingleOrDefault(a => a.MyId == destinationLinkId) as DestinationWordLinkDetail;
                if (dest != null)
                {
                    // An empty message is stored as "success"; a null message is stored as null.
                    dest.MyStatus = (message == string.Empty) ? "success" : message;
                    dest.DateLastUpdate = dateLastUpdated;
                    // Stops at the first match, so only one destination is ever updated.
                    return;
                }
            }
        }

        /// <summary>
        /// This sets the status of the block/link combo.
        /// </summary>
        /// <param name="dwld">The dest.</param>
        /// <param name="folioLinkId">The folio link id.</param>
        /// <param name="sourceId">The source id.</param>
        public void UpdateDestination(DestinationWordLinkDetail dwld, Guid folioLinkId, Guid sourceId)
        {
            var link = this.MyLinks.SingleOrDefault(a => a.MyId == folioLinkId);
            if (link != null)
            {
                // The destination is matched by block id rather than by id, and SingleOrDefault
                // throws if the block appears twice in this folio link.
                var source = link.DestinationLinks.SingleOrDefault(a => a.Found(dwld.MyBlockId)) as DestinationWordLinkDetail;
                if (source != null)
                {
                    link.DestinationLinks.Remove(source);
                    // Keeps the old source binding, so the replacement destination stays tied to
                    // the same range.
                    dwld.MySourceLinkId = source.MySourceLinkId;
                    link.DestinationLinks.Add(dwld);
                }
            }
        }

        /// <summary>
        /// This updates header for destination but links will be off. Shouldn't happen.
        /// </summary>
        /// <param name="blockId">The block id.</param>
        /// <param name="header">The header.</param>
        public void UpdateHeaderByBlockId(System.Guid blockId, LibraryObjectHeader header)
        {
            DestinationWordLinkDetail dest = null;
            SourceExcelLinkDetail source = null;

            var curGuid = Guid.Empty;
            // Compares headers by reference, not by SpecialEquals, so an equal but separate header
            // object counts as not found.
            var found = this.MyLinks.FirstOrDefault(a => a.MyHeader == header);
            foreach (var link in this.MyLinks)
            {
                dest = link.DestinationLinks.SingleOrDefault(a => a.Found(blockId.ToString())) as DestinationWordLinkDetail;
                if (dest != null)
                {
                    if (found == null)
                    {
                        // With no link already owning this header object, the header is swapped in
                        // place and no re-link happens.
                        link.MyHeader = header;
                    }
                    else
                    {
                        curGuid = link.MyId;
                        source = link.SourceLinks.FirstOrDefault(a => a.MyId == dest.MySourceLinkId) as SourceExcelLinkDetail;
                    }

                    // Only the first folio link holding the block is handled.
                    break;
                }
            }

            if (source != null &&
                dest != null)
            {
                // Clones are taken before DeleteLink, which may drop the source and the whole
                // folio link, so the data survives for AddLink.
                source = Utilities.GetClone(source);
                dest = Utilities.GetClone(dest);
                this.DeleteLink(blockId.ToString(), curGuid);
                // The password is carried over from the link that already owns the header, or set
                // to empty if there is none.
                string password = (found != null) ? found.MyPassword : string.Empty;
                this.AddLink(header, source, dest, password);
            }
        }

        /// <summary>
        /// This deletes a block/link association.
        /// </summary>
        /// <param name="blockId">The block id.</param>
        /// <param name="folioLinkId">The folio link id.</param>
        public void DeleteLink(string blockId, Guid folioLinkId)
        {
            var link = this.MyLinks.SingleOrDefault(a => a.MyId == folioLinkId);
            if (link != null)
            {
                // Block ids must be unique within a folio link, or SingleOrDefault throws.
                var dest = link.DestinationLinks.SingleOrDefault(a => a.Found(blockId)) as DestinationWordLinkDetail;
                if (dest != null)
                {
                    link.DestinationLinks.Remove(dest);
                    var sourceRangeName =
                        link.SourceLinks.SingleOrDefault(a => a.MyId == dest.MySourceLinkId) as SourceExcelLinkDetail;
                    // The source range is removed only when no remaining destination still points
                    // at it.
                    if (sourceRangeName != null &&
                        link.DestinationLinks.Any(a => a.MySourceLinkId == sourceRangeName.MyId) == false)
                    {
                        link.SourceLinks.Remove(sourceRangeName);
                        // A folio link left with no sources is removed entirely, so MyLinks never
                        // keeps an empty source list through this path.
                        if (link.SourceLinks.Count == 0)
                        {
                            this.MyLinks.Remove(link);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This adds a link for a word object and a source object.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="source">The source.</param>
        /// <param name="nfcId">The NFC id.</param>
        /// <param name="password">The password.</param>
        public void AddLink(LibraryObjectHeader header, SourceExcelLinkDetail source, string nfcId, string password)
        {
            // Folio links are matched by SpecialEquals on the header, so each header maps to at
            // most one LinkedFolioInfo.
            var link = this.MyLinks.FirstOrDefault(a => a.MyHeader.SpecialEquals(header));

            if (link == null)
            {
                link = new LinkedFolioInfo();
                link.MyHeader = header;
                link.MyPassword = password;
                this.MyLinks.Add(link);
            }

            // Range names are unique per folio link; re-adding a range replaces the old detail but
            // keeps its id so existing destinations stay bound.
            var existingSource =
                link.SourceLinks.FirstOrDefault(a => a.Found(source.MyRangeName)) as SourceExcelLinkDetail;
            if (existingSource != null)
            {
                source.MyId = existingSource.MyId;
                link.SourceLinks.Remove(existingSource);
            }

            link.SourceLinks.Add(source);

            // The new destination is always given a fresh id unless the block already exists, in
            // which case the old id is reused.
            var dest = new DestinationWordLinkDetail();
            dest.MyBlockId = nfcId;
            dest.MySourceLinkId = source.MyId;
            dest.DateLastUpdate = DateTime.UtcNow;
            var destExist = link.DestinationLinks.FirstOrDefault(a => a.Found(dest.MyBlockId)) as DestinationWordLinkDetail;
            if (destExist != null)
            {
                dest.MyId = destExist.MyId;
                link.DestinationLinks.Remove(destExist);
            }

            // This overload always sets UseDestinationFormating to false, unlike the overload that
            // takes a destination.
            dest.UseDestinationFormating = false;
            link.DestinationLinks.Add(dest);
        }

        /// <summary>
        /// This adds a link for a word object and a source object.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="source">The source.</param>
        /// <param name="dest">The dest.</param>
        /// <param name="password">The password.</param>
        public void AddLink(LibraryObjectHeader header, SourceExcelLinkDetail source, DestinationWordLinkDetail dest, string password)
        {
            var link = this.MyLinks.FirstOrDefault(a => a.MyHeader.SpecialEquals(header));

            if (link == null)
            {
                link = new LinkedFolioInfo();
                link.MyHeader = header;
                link.MyPassword = password;
                this.MyLinks.Add(link);
            }

            var existingSource =
                link.SourceLinks.FirstOrDefault(a => a.Found(source.MyRangeName)) as SourceExcelLinkDetail;
            if (existingSource != null)
            {
                source.MyId = existingSource.MyId;
                link.SourceLinks.Remove(existingSource);
            }

            link.SourceLinks.Add(source);

            // The caller's destination object is stored directly, not copied, so later changes to
            // it show up in this collection.
            var destExist = link.DestinationLinks.FirstOrDefault(a => a.Found(dest.MyBlockId)) as DestinationWordLinkDetail;
            if (destExist != null)
            {
                dest.MyId = destExist.MyId;
                link.DestinationLinks.Remove(destExist);
            }

            dest.MySourceLinkId = source.MyId;
            dest.DateLastUpdate = DateTime.UtcNow;
            // Single-cell ranges (narratives) are switched to destination formatting; for tables
            // the caller's setting is kept.
            if (source.IsTableLink == false)
            {
                dest.UseDestinationFormating = true;
            }

            link.DestinationLinks.Add(dest);
        }

        /// <summary>
        /// This gets the source information for a byblockId.
        /// </summary>
        /// <param name="blockId">The block id.</param>
        /// <returns>Source information.</returns>
        public LibraryObjectHeader GetSourceHeader(string blockId)
        {
            foreach (var link in this.MyLinks)
            {
                var curDest = link.DestinationLinks.FirstOrDefault(a => a.Found(blockId)) as DestinationWordLinkDetail;
                if (curDest != null)
                {
                    // Where never returns null, so this check always passes and the header is
                    // returned for any matching block.
                    var curSource = link.SourceLinks.Where(a => a.MyId.Equals(curDest.MySourceLinkId));
                    if (curSource != null)
                    {
                        return link.MyHeader;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// This gets the link for a specified blockId.
        /// </summary>
        /// <param name="blockId">The block id.</param>
        /// <param name="lki">The lki.</param>
        /// <returns>False if it can't find a block id.</returns>
        public bool TryGetLinkInfoToUpdate(string blockId, out LinkedFolioInfo lki)
        {
            lki = null;
            foreach (var link in this.MyLinks)
            {
                // The loop does not break, so if several folio links hold the block, the last one
                // wins.
                var curDest = link.DestinationLinks.FirstOrDefault(a => a.Found(blockId)) as DestinationWordLinkDetail;
                if (curDest != null)
                {
                    lki = link.Clone() as LinkedFolioInfo;
                    // Only the destinations sharing the block's source are kept; for example, a
                    // range feeding three blocks gives three destinations.
                    lki.DestinationLinks = new List<DestinationLinkDetailBase>(link.DestinationLinks.Where(a => a.MySourceLinkId.Equals(curDest.MySourceLinkId)));
                    lki.SourceLinks = new List<SourceLinkDetailBase>(link.SourceLinks.Where(a => a.MyId.Equals(curDest.MySourceLinkId)));

                    //// Need deep copy
                    lki.DestinationLinks = Utilities.CloneList<DestinationLinkDetailBase>(lki.DestinationLinks);
                    lki.SourceLinks = Utilities.CloneList<SourceLinkDetailBase>(lki.SourceLinks);
                }
            }

            return lki != null;
        }

        /// <summary>
        /// This builds a new FolioLinks that contains links subject by the parameters.
        /// </summary>
        /// <param name="includeAll">if set to <c>true</c> [include all].</param>
        /// <param name="blockIds">The block ids.</param>
        /// <param name="ignoreTables">Any table ranges cannot be paste without paste-special so it is difficult to include all objects.  In some cases, we want to skip them.</param>
        /// <param name="ignoreNaratives">Any narratives ranges cannot be paste without paste-special so it is difficult to include all objects.  In some cases, we want to skip them.</param>
        /// <returns>Folio links that have links that we are looking.</returns>
        public FolioLinks BuildLinks(bool includeAll, List<string> blockIds, bool ignoreTables, bool ignoreNaratives)
        {
            var toReturn = new FolioLinks();
            foreach (var link in this.MyLinks)
            {
                var dwd = new List<DestinationLinkDetailBase>();
                var sourceGuids = new List<Guid>();
                // The foreach cast throws if any destination is not a DestinationWordLinkDetail.
                foreach (DestinationWordLinkDetail dest in link.DestinationLinks)
                {
                    // When includeAll is false, blockIds must not be null.
                    if (includeAll || blockIds.Contains(dest.MyBlockId))
                    {
                        if (ignoreTables || ignoreNaratives)
                        {
                            var source = link.SourceLinks.FirstOrDefault(a => a.MyId.Equals(dest.MySourceLinkId)) as SourceExcelLinkDetail;
                            // With a filter on, a destination whose source is missing is skipped
                            // rather than copied.
                            if (source == null)
                            {
                                continue;
                            }

                            if (source.IsTableLink && ignoreTables)
                            {
                                continue;
                            }

                            // A narrative here means a non-table source, that is, a single-cell
                            // range.
                            if (ignoreNaratives && source.IsTableLink == false)
                            {
                                continue;
                            }
                        }

                        // Destinations are copied; the header is shared by reference with the
                        // original.
                        dwd.Add(new DestinationWordLinkDetail(dest));
                        if (sourceGuids.Contains(dest.MySourceLinkId) == false)
                        {
                            sourceGuids.Add(dest.MySourceLinkId);
                        }
                    }
                }

                if (dwd.Count > 0)
                {
                    var newFoliInfo = new LinkedFolioInfo();
                    newFoliInfo.MyHeader = link.MyHeader;
                    newFoliInfo.MyPassword = link.MyPassword;
                    newFoliInfo.DestinationLinks = new List<DestinationLinkDetailBase>(dwd);
                    // Keeps only the sources used by kept destinations, so the result never
                    // carries an orphaned range.
                    newFoliInfo.SourceLinks = new List<SourceLinkDetailBase>(link.SourceLinks.Where(a => sourceGuids.Contains(a.MyId)));

                    newFoliInfo.SourceLinks = Utilities.CloneList<SourceLinkDetailBase>(newFoliInfo.SourceLinks);

                    toReturn.MyLinks.Add(newFoliInfo);
                }
            }

            return toReturn;
        }

        /// <summary>
        /// This gets the link for a specified source id.
        /// </summary>
        /// <param name="mySourceLinkId">My source link id.</param>
        /// <param name="lki">The lki.</param>
        /// <returns>False if it can't find a block id.</returns>
        public bool TryGetLinkInfoToUpdateBySourceId(Guid mySourceLinkId, out LinkedFolioInfo lki)
        {
            lki = null;
            foreach (var link in this.MyLinks)
            {
                // As with the block lookup, there is no break, so a source id found in several
                // folio links returns the last one.
                var curSource = link.SourceLinks.FirstOrDefault(a => a.MyId == mySourceLinkId) as SourceExcelLinkDetail;
                if (curSource != null)
                {
                    lki = link.Clone() as LinkedFolioInfo;
                    lki.DestinationLinks = new List<DestinationLinkDetailBase>(link.DestinationLinks.Where(a => a.MySourceLinkId.Equals(mySourceLinkId)));
                    lki.SourceLinks = new List<SourceLinkDetailBase>(link.SourceLinks.Where(a => a.MyId.Equals(mySourceLinkId)));

                    //// Need deep copy
                    lki.DestinationLinks = Utilities.CloneList<DestinationLinkDetailBase>(lki.DestinationLinks);
                    lki.SourceLinks = Utilities.CloneList<SourceLinkDetailBase>(lki.SourceLinks);
                }
            }

            return lki != null;
        }

        /// <summary>
        /// This gets the link for a specified blockId.
        /// </summary>
        /// <param name="myBlockId">The myBlock id.</param>
        /// <param name="lki">The lki.</param>
        /// <returns>False if it can't find a block id.</returns>
        public bool TryGetLinkInfoToUpdateByBlockId(Guid myBlockId, out LinkedFolioInfo lki)
        {
            lki = null;
            foreach (var link in this.MyLinks)
            {
                // The block Guid is compared as its default ToString form, so stored block ids
                // must use that same format to match.
                var curDestLink = link.DestinationLinks.FirstOrDefault(a => a.Found(myBlockId.ToString()));
                if (curDestLink != null)
                {
                    lki = link.Clone() as LinkedFolioInfo;
                    lki.DestinationLinks = new List<DestinationLinkDetailBase>(link.DestinationLinks.Where(a => a.Found(myBlockId.ToString())));
                    lki.SourceLinks = new List<SourceLinkDetailBase>(link.SourceLinks.Where(a => a.MyId.Equals(curDestLink.MySourceLinkId)));

                    //// Need deep copy
                    lki.DestinationLinks = Utilities.CloneList<DestinationLinkDetailBase>(lki.DestinationLinks);
                    lki.SourceLinks = Utilities.CloneList<SourceLinkDetailBase>(lki.SourceLinks);
                }
            }

            return lki != null;
        }

        /// <summary>
        /// This look for a specific block id.
        /// </summary>
        /// <param name="blockId">The block id.</param>
        /// <returns>True if it is valid.</returns>
        public bool IsValidBlockId(string blockId)
        {
            foreach (var link in this.MyLinks)
            {
                var curDest = link.DestinationLinks.FirstOrDefault(a => a.Found(blockId));
                if (curDest != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This retrieves the range in use count.
        /// </summary>
        /// <param name="rangeName">Name of the range.</param>
        /// <returns>The int of usage count.</returns>
        public int RangeInUseCount(string rangeName)
        {
            int toReturn = 0;
            foreach (var link in this.MyLinks)
            {
                // SingleOrDefault throws if one folio link has the same range name twice;
                // AddLink's replace step prevents that.
                var seld = link.SourceLinks.SingleOrDefault(a => a.Found(rangeName)) as SourceExcelLinkDetail;
                if (seld != null)
                {
                    // Counts bindings across all folio links; for example, a range used by two
                    // blocks in one link and one in another gives 3.
                    toReturn += link.DestinationLinks.Where(a => a.MySourceLinkId == seld.MyId).Count();
                }
            }

            return toReturn;
        }

        /// <summary>
        /// This checks the equality of the object.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>Returns true if they are equal.</returns>
        public override bool Equals(object obj)
        {
            var other = obj as FolioLinks;
            if (other == null)
            {
                return false;
            }

            // Compares the links through Utilities.CheckEquals, which includes each link's id and
            // password.
            if (!Utilities.CheckEquals<LinkedFolioInfo>(this.MyLinks, other.MyLinks))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Since this is not immutable, it just uses the base implementation.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            // Reference-based hash, so two instances that are Equal can hash differently; do not
            // use as dictionary keys by value.
            return base.GetHashCode();
        }

        /// <summary>
        /// This clones the object.
        /// </summary>
        /// <returns>The cloned object.</returns>
        public object Clone()
        {
            return new FolioLinks(this);
        }
    }
}
