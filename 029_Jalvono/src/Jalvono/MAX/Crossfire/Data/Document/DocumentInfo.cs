/*
 * Holds the noteblocks of a single-document design sheet and turns their markup into tagging
 * entries. Noteblocks sit in a Hashtable, which the XML serializer reads and rebuilds through
 * SerializedNoteblocks. SetDirtyStatus pushes a dirty flag down to every folio cache under every
 * detail block. GetAllLinkingInfos walks each noteblock's markup by region and filters it with a
 * TaggingListFilter. When that filter asks for linking only, it emits one TaggingInfo per linked
 * nugget, getting section data from GetSectionIdAndNameByBlockKey through caches that last for one
 * call.
 */
namespace Jalvono.MAX.Crossfire.Data.Document
{
    using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
    using Jalvono.MAX.Common.Data;
    using Jalvono.MAX.Common.Data.DocumentContent;
    using Jalvono.MAX.Common.Data.Folio;
    using Jalvono.MAX.Common.Data.Linking;
    using Jalvono.MAX.Common.DataModel;
    using Jalvono.MAX.Common.DataModel.ReviewersGuide;
    using Jalvono.MAX.Common.Resources;
    using Jalvono.MAX.Common.Utilities;

    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Locations;

    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Linq;
    using System.Xml.Serialization;
   

    [XmlRoot("ClientDesignSheetInfo")]
    public class DocumentInfo : ClientDesignSheetInfo
    {
        /// <summary>
        /// The live keyed store is kept out of XML, so only the array form below is written.
        /// </summary>
        [XmlIgnore]
        public Hashtable Noteblocks { get { return noteblocks; } }

        [XmlElement("Noteblocks")]
        public Jalvono.MAX.Common.Data.Folio.NoteblockInfo[] SerializedNoteblocks
        {
            // Copies the non-null values into a new array; Hashtable enumeration order is not
            // defined, so the written order need not match insertion order.
            get
            {
                List<Jalvono.MAX.Common.Data.Folio.NoteblockInfo> list = new List<Jalvono.MAX.Common.Data.Folio.NoteblockInfo>();

                foreach (NoteblockInfo info in this.noteblocks.Values)
                {
                    if (info != null)
                    {
                        list.Add(info);
                    }
                }
                return list.ToArray();
            }

            set
            {
                // The store is cleared first, so a null array leaves no noteblocks at all rather
                // than keeping the old ones.
                this.noteblocks.Clear();

                if (value != null)
                {
                    foreach (NoteblockInfo info in value)
                    {
                        this.noteblocks.Add(Jalvono.MAX.Common.Data.Folio.NoteblockInfo.Id, info);
                    }
                }
            }
        }

        protected Hashtable noteblocks = new Hashtable();

        public DocumentInfo()
            : base()
        {
            // Starts with the saved name "Document", the same text WordDocumentData uses for its
            // sheet name.
            savedName = "Document";
        }

        protected override void SetDirtyStatus(bool isDirty)
        {
            // Mark all fails as being dirty/clean.
            if (Noteblocks != null && Noteblocks.Count > 0)
            {
                // Noteblocks or detail blocks whose block collections are null or empty are
                // skipped rather than walked.
                foreach (NoteblockInfo noteblock in Noteblocks.Values)
                {
                    if (noteblock.DetailLevelBlocks != null && noteblock.DetailLevelBlocks.Count > 0)
                    {
                        foreach (DetailBlock block in noteblock.DetailLevelBlocks.Values)
                        {
                            List<DocumentNuggetFolioCache> fails = block.GetAllNFCs();
                            foreach (DocumentNuggetFolioCache fail in fails)
                            {
                                fail.IsDesignDirty = isDirty;
                            }
                        }
                    }
                }
            }
        }

		public override void GetAllLinkingInfos(ref List<TaggingInfo> taggingInfoItems, TaggingListFilter taggingListFilter)
		{
			// A null filter is swapped for a default one, so the property reads below never
			// dereference null.
			if (taggingListFilter == null)
			{
				taggingListFilter = new TaggingListFilter();
			}

			if (noteblocks != null)
			{
				// These per-call caches are keyed by detail block id and filled lazily by
				// GetSectionIdAndNameByBlockKey, so each block's section is resolved once per
				// call.
				Dictionary<string, string> sectionIdByBlockkey = new Dictionary<string, string>();
				Dictionary<string, string> sectionNameByBlockKey = new Dictionary<string, string>();

				// Filled at most once per call, on the first section-based item; that same list
				// instance is then shared by every item produced.
				List<string> parentSectionIdsBySectionId = null;

				string sectionId = "";
				if (taggingListFilter.IsSectionBasedFilter)
				{
					sectionId = taggingListFilter.SectionId;
				}

				// Maps each ordered block id to its position; a repeated id keeps its last
				// position, e.g. ["a","b","a"] gives a→2, b→1.
				var blockIdIndexes = new Dictionary<string, int>();
				if (taggingListFilter.OrderedBlockIds != null)
				{
					for (int i = 0; i < taggingListFilter.OrderedBlockIds.Count; i++)
					{
						blockIdIndexes[taggingListFilter.OrderedBlockIds[i]] = i;
					}
				}

				foreach (NoteblockInfo noteblockInfo in noteblocks.Values)
				{
					Dictionary<RegionKey, DocumentNuggetFolioCache> dic = noteblockInfo.GetAllMarkupByRegion();

					foreach (RegionKey key in dic.Keys)
					{
						// A region passes if there is no ordered list, block filtering is off, or
						// the region's DetailBlockId is in the list.
						if (taggingListFilter.OrderedBlockIds == null ||
							taggingListFilter.FilterByBlockIds == false ||
							taggingListFilter.OrderedBlockIds.Contains(key.MyBlockKey.DetailBlockId) == true
						   )
						{
							DocumentNuggetFolioCache nugget = dic[key];
							if (taggingListFilter.OrderedBlockIds != null && taggingListFilter.FilterByBlockIds)
							{
								// When block filtering is on, the nugget's own Id must also appear
								// in the list, otherwise the region is skipped.
								if (!taggingListFilter.OrderedBlockIds.Contains(nugget.Id.ToString()))
								{
									continue;
								}
							}

							// Stamps this sheet's name onto the region key object itself before it
							// is handed out.
							key.SheetName = Name;

							if (taggingListFilter.IncludeLinkingOnly == true )
							{
								// Only nuggets with a non-empty ExcelLinkId become tagging
								// entries; with IncludeLinkingOnly false nothing is added at all.
								if (!String.IsNullOrEmpty(nugget.ExcelLinkId))
								{
									TaggingInfo taggingInfo = new TaggingInfo();
									taggingInfo.MarkupId = nugget.Id.ToString();
									taggingInfo.ParentSectionIds = new List<string>();
									taggingInfo.RegionKey = key;

									if (taggingInfo != null)
									{
										if (taggingListFilter.IncludeSectionInfo)
										{
											try
											{
												if (taggingListFilter.IsSectionBasedFilter)
												{
													// A section-based filter forces the filter's section
													// id onto every key, and all items share one
													// parent-section list.
													key.MyBlockKey.SectionId = sectionId;

													if (parentSectionIdsBySectionId == null)
													{
														parentSectionIdsBySectionId = DesignTemplate.GetParentSectionIds(
														new DetailBlockKey(key.MyBlockKey)).ToList();
													}
													taggingInfo.ParentSectionIds = parentSectionIdsBySectionId;
												}
												else
												{
													// Otherwise the id and name come from the per-block
													// caches; the name, not the id, becomes the single
													// parent-section entry.
													KeyValuePair<string, string> sectionIdAndName = GetSectionIdAndNameByBlockKey(key, taggingListFilter,
														ref sectionNameByBlockKey, ref sectionIdByBlockkey);

													key.MyBlockKey.SectionId = sectionIdAndName.Key;
													taggingInfo.ParentSectionIds = new List<string>() { sectionIdAndName.Value };
												}
											}
											catch (Exception ex)
											{
												// A failure while resolving sections is only traced;
												// the entry is still added, just without section
												// data.
												TraceUtility.WriteLineWarning("GetAllTaggingAndCommentInfo - warning: " + ex.Message);
											}
										} // End - if (taggingListFilter.IncludeSectionInfo).

										if (taggingListFilter.IncludeLinkingOnly == true)
										{

											taggingInfo.ElementLabel = nugget.ExcelLinkId;
											taggingInfo.ElementLabelRole = nugget.ExcelLinkId;
											taggingInfo.ElementStandardLabel = nugget.ExcelLinkId;
											bool isSingleCellLink = false;
											DetailBlock block;
											// If no detail block matches the nugget id,
											// isSingleCellLink stays false and the table label is
											// used. A found block that is not a DetailTable gets
											// the single-link label.
											if (noteblockInfo.DetailLevelBlocks.TryGetValue(nugget.Id.ToString(), out block))
											{
												isSingleCellLink = block is DetailTable == false;
											}
											taggingInfo.LeafLabel = isSingleCellLink
												? Jalvono.MAX.Common.Resources.StringResourceUtility.GetString(@"Jalvono.MAX.Crossfire.Data.ClientDesignSheetInfo.FormatLabelForLinkedElement.SingleLink")
												: Jalvono.MAX.Common.Resources.StringResourceUtility.GetString(@"Jalvono.MAX.Crossfire.Data.ClientDesignSheetInfo.FormatLabelForLinkedElement.TableLink");
										}
										
										// Block ids missing from the ordered list get a null sort
										// index instead of a position.
										if(blockIdIndexes.ContainsKey(taggingInfo.MarkupId))
										{
											taggingInfo.DocumentSortIndex = blockIdIndexes[taggingInfo.MarkupId];
										}
										else
										{
											taggingInfo.DocumentSortIndex = null;
										}
										taggingInfoItems.Add(taggingInfo);
									}
								}
							}
							
						} // End - if (taggingListFilter.OrderedBlockIds == null ||.
					} // End foreach (RegionKey key...

				} // End - foreach (NoteblockInfo noteblockInfo in noteblocks.Values).
			} // End - if (noteblocks != null).

		} // End - public override void GetAllLinkingInfos().
		
		/// <summary>
		/// Returns (section id, section name) for the region's detail block, filling both caches on
		/// first sight of the block id.
		/// </summary>
		private KeyValuePair<string, string> GetSectionIdAndNameByBlockKey(
			RegionKey key, TaggingListFilter taggingListFilter, 
			ref Dictionary<string, string> sectionIdByBlockkey, 
			ref Dictionary<string, string> sectionNameByBlockKey)
		{
			string sectionId;
			if (!sectionIdByBlockkey.TryGetValue(key.MyBlockKey.DetailBlockId, out sectionId))
			{
				// The section id comes from the design template's parent section for the block.
				sectionId = DesignTemplate.GetParentSectionId(new DetailBlockKey(key.MyBlockKey));
				sectionIdByBlockkey[key.MyBlockKey.DetailBlockId] = sectionId;
			}

			string sectionName;
			if (!sectionNameByBlockKey.TryGetValue(key.MyBlockKey.DetailBlockId, out sectionName))
			{
				sectionName = string.Empty;
				if (!string.IsNullOrEmpty(sectionId))
				{
					if (taggingListFilter.ContentSetions != null)
					{
						// With content sections supplied, the name comes from the section found by
						// Guid; a section id that is not a GUID throws here, and the caller's
						// catch absorbs it.
						ContentSection section = taggingListFilter.ContentSetions.GetSectionById(new Guid(sectionId));
						if (section != null)
						{
							sectionName = section.Name;
						}
					}
					else
					{
						// Without content sections, a block with exactly one parent section uses
						// that parent id as its name; any other count leaves the name empty.
						List<string> sectionIds = DesignTemplate.GetParentSectionIds(
											new DetailBlockKey(key.MyBlockKey)).ToList();
						if (sectionIds != null && sectionIds.Count == 1)
						{
							sectionName = sectionIds[0];
						}
					}
				}
				sectionNameByBlockKey[key.MyBlockKey.DetailBlockId] = sectionName;
			}

			return new KeyValuePair<string, string > (sectionId, sectionName);
		}

        /// <summary>
        /// Checks the Folio State of DocumentInfo to see if changes have occured that require
        /// the folio to be saved.
        /// It does not indicate if individual docitems are dirty, nor if styles or
        /// locks are altered.
        /// </summary>
        protected override bool HasChanges()
        {
            return IsFolioLevelDirty;
        }

        /// <summary>
        /// Always yields an empty sequence, so callers iterating sorted nuggets get nothing for
        /// this sheet type.
        /// </summary>
        public override IEnumerable<NuggetFolioCache> GetSortedNuggets() { return Enumerable.Empty<NuggetFolioCache>(); }
    }
}
