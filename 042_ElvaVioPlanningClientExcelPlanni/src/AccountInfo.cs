/*
 * Turns an XML element named "I", with nested "I" children, into a tree of account rows and back.
 * Each row has fixed attributes (id, rank, visibility, edit and split flags, lock code, display
 * text) and per-column data packed into attribute names: a column key followed by "CanEdit",
 * "Class", "fx" or "cn" fills a CellInfo, and names starting with "h" fill a HeaderInfo. The text
 * content becomes Value. There are two ways in: ReadXml streams through an XmlReader and recurses
 * for each child, while FromXElement walks an already loaded XElement. WriteXml emits the same
 * attribute scheme and writes child elements itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client.ExcelPlanning
{
    public class AccountInfo : IXmlSerializable
    {
        /// <summary>
        /// Used for both this element and every nested child, so the reader only recurses into
        /// children with this exact, case-sensitive name.
        /// </summary>
        private const string RootElementName = "I";
        private const string IdAttributeName = "id";
        private const string RankNumberAttributeName = "rn";
        private const string VisibleAttributeName = "Visible";
        /// <summary>
        /// Same text as ColumnCanEditPart. An attribute named exactly "CanEdit" is the row's own
        /// edit flag, while a name with a column key in front of it is that column's flag.
        /// </summary>
        private const string CanEditAttributeValue = "CanEdit";
        private const string LockCodeAttributeValue = "lock-code";
        private const string DisplayAsAttributeName = "displayAs";
        private const string CountAttributeName = "Count";
        private const string ColumnCanEditPart = "CanEdit";
        private const string ColumnClassPart = "Class";
        private const string ColumnFormulaPart = "fx";
        private const string ColumnCellNotePart = "cn";
        private const string HeaderIdAttributeSuffix = "Id";
        /// <summary>
        /// Header attributes are matched on this prefix ignoring case, so "h2" and "H2" both count;
        /// the key kept is the whole attribute name minus any "Id" suffix.
        /// </summary>
        private const string HeaderColumnNamePrefix = "h";
        private const string CanAddSplitName = "canAddSplit";
        private const string CanSplitRowName = "canSplitRow";
        private const string CanDeleteSplitName = "canDeleteSplit";
        private const string IsContraRowAttributeName = "isContraRow";

        private List<AccountInfo> children;  // Use a List for easier update.  ReadOnlyCollection is created for outside consumption.
        public string Id { get; private set; }
        public int RankNumber { get; private set; }

        public bool IsContra { get; private set; }

        public string LockCode { get; private set; }

        public string DisplayAs { get; private set; }
        public IReadOnlyDictionary<string, CellInfo> CellInfo { get; private set; }

        public string Value { get; private set; }

        public IReadOnlyDictionary<string, HeaderInfo> Headers { get; private set; }

        /// <summary>
        /// Defaults to true; WriteXml only writes the attribute when it is false, so an absent
        /// attribute means visible.
        /// </summary>
        public bool IsVisible { get; private set; } = true;

        public bool IsEditable { get; private set; } = true;

        public bool CanAddSplitOnStandardSheet { get; private set; }

        public bool CanSplitRowOnModeledSheet { get; private set; }

        /// <summary>
        /// Nullable so that "no attribute" can be kept apart from false; ReadXml resets it to null
        /// and WriteXml omits it while null.
        /// </summary>
        public bool? CanDeleteSplitRowOnModeledSheet { get; private set; }

        /// <summary>
        /// Returns null when children were never assigned, which happens when ReadXml meets an
        /// empty element.
        /// </summary>
        public IEnumerable<AccountInfo> Children => children?.AsReadOnly();

        public static AccountInfo FromXElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            AccountInfo accountInfo = new AccountInfo();
            InitializeFromXElement(accountInfo, element);

            return accountInfo;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// The reader must be positioned at or before an "I" element; when it is not, the method
        /// returns without consuming anything and the object keeps its defaults.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            if (reader.MoveToContent() != XmlNodeType.Element || !reader.LocalName.Equals(RootElementName, StringComparison.Ordinal))
            {
                return;
            }

            // CellInfo and Headers are only assigned here, so an element with no attributes leaves
            // both at their previous value.
            if (reader.HasAttributes)
            {
                // read cellinfo and headerinfo together.
                var cellInfo = new Dictionary<string, CellInfo>();
                var headers = new Dictionary<string, HeaderInfo>();

                // Reset before the attribute loop so that a missing attribute gives false, false
                // and null rather than a stale value.
                CanAddSplitOnStandardSheet = false;
                CanSplitRowOnModeledSheet = false;
                CanDeleteSplitRowOnModeledSheet = null;

                // Attribute names are matched exactly first; any name not listed falls to the
                // default branch and is decoded as column data.
                while (reader.MoveToNextAttribute())
                {
                    switch (reader.Name)
                    {
                        case IdAttributeName:
                            Id = reader.Value;
                            break;
                        case RankNumberAttributeName:
                            RankNumber = XmlConvert.ToInt32(reader.Value);
                            break;
                        case CanEditAttributeValue:
                            IsEditable = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case LockCodeAttributeValue:
                            LockCode = reader.Value;
                            break;
                        case DisplayAsAttributeName:
                            DisplayAs = reader.Value;
                            break;
                        case VisibleAttributeName:
                            IsVisible = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case CanAddSplitName:
                            CanAddSplitOnStandardSheet = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case CanSplitRowName:
                            CanSplitRowOnModeledSheet = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case CanDeleteSplitName:
                            CanDeleteSplitRowOnModeledSheet = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case IsContraRowAttributeName:
                            IsContra = XmlConvert.ToBoolean(reader.Value);
                            break;
                        default:
                            {
                                // Example: "x1CanEdit"="false" finds "CanEdit" at index 2, so the
                                // key is "x1" and that column's IsEditable becomes false. The
                                // checks run in order, so a name that contains both "CanEdit" and
                                // "fx" is treated as an edit flag.
                                int canEditPartIndex = reader.Name.IndexOf(ColumnCanEditPart, StringComparison.Ordinal);
                                int classPartIndex = reader.Name.IndexOf(ColumnClassPart, StringComparison.Ordinal);
                                int formulaPartIndex = reader.Name.IndexOf(ColumnFormulaPart, StringComparison.Ordinal);
                                int noteIndex = reader.Name.IndexOf(ColumnCellNotePart, StringComparison.Ordinal);

                                if (canEditPartIndex != -1)
                                {
                                    CellInfo ci = AccountInfo.GetCellInfo(cellInfo, reader.Name.Substring(0, canEditPartIndex));
                                    ci.IsEditable = XmlConvert.ToBoolean(reader.Value);
                                }
                                else if (classPartIndex != -1)
                                {
                                    CellInfo ci = AccountInfo.GetCellInfo(cellInfo, reader.Name.Substring(0, classPartIndex));
                                    ci.ClassAttributes = reader.Value;
                                }
                                else if (formulaPartIndex != -1)
                                {
                                    CellInfo ci = AccountInfo.GetCellInfo(cellInfo, reader.Name.Substring(0, formulaPartIndex));
                                    ci.Formula = reader.Value;
                                }
                                else if (noteIndex != -1)
                                {
                                    CellInfo ci = AccountInfo.GetCellInfo(cellInfo, reader.Name.Substring(0, noteIndex));
                                    ci.Note = reader.Value;
                                }
                                else if (reader.Name.StartsWith(HeaderColumnNamePrefix, StringComparison.OrdinalIgnoreCase))
                                {
                                    // Example: "h2"="Budget" sets Headers["h2"].Name, and
                                    // "h2Id"="7" cuts at "Id" to give the same key "h2" and sets
                                    // its Id.
                                    int headerIdPartIndex = reader.Name.IndexOf(HeaderIdAttributeSuffix, StringComparison.Ordinal);

                                    if (headerIdPartIndex != -1)
                                    {
                                        AccountInfo.GetHeaderInfo(headers, reader.Name.Substring(0, headerIdPartIndex)).Id = reader.Value;
                                    }
                                    else
                                    {
                                        AccountInfo.GetHeaderInfo(headers, reader.Name).Name = reader.Value;
                                    }
                                }
                                break;
                            }
                    }
                }

                this.CellInfo = cellInfo;
                Headers = headers;
                // Returns from the attributes to the element node so that IsEmptyElement and the
                // following Read act on the element itself.
                reader.MoveToElement();
            }

            // A self-closing element has no text or children; Value stays null and the final Read
            // moves past it.
            if (!reader.IsEmptyElement)
            {
                reader.Read();
                if (reader.NodeType == XmlNodeType.Text)
                {
                    // Only a text node directly after the start tag is taken as Value, trimmed.
                    // Anything else gives an empty string.
                    Value = reader.Value?.Trim();
                    reader.Read();
                }
                else
                {
                    Value = string.Empty;
                }

                // MoveToContent skips whitespace between children. Each child's own ReadXml
                // consumes its end tag, which leaves the reader on the next sibling or on this
                // element's end tag.
                children = new List<AccountInfo>();
                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName.Equals(RootElementName, StringComparison.Ordinal))
                {
                    var childAccountInfo = new AccountInfo();
                    childAccountInfo.ReadXml(reader);
                    children.Add(childAccountInfo);
                }
            }

            // Consumes either this element's end tag or the self-closing element, leaving the
            // reader on whatever follows.
            reader.Read();
        }

        /// <summary>
        /// Writes attributes only onto an element the caller has already opened, then the text,
        /// then each child wrapped in a new "I" element. All attributes have to come before
        /// WriteValue, because an XmlWriter cannot add attributes once content has been written.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteAttributeString(IdAttributeName, Id);
            writer.WriteAttributeString(RankNumberAttributeName, XmlConvert.ToString(RankNumber));

            // Writes "0", which XmlConvert.ToBoolean in ReadXml reads back as false.
            if (!IsVisible)
            {
                writer.WriteAttributeString(VisibleAttributeName, "0");
            }

            if (!string.IsNullOrEmpty(DisplayAs))
            {
                writer.WriteAttributeString(DisplayAsAttributeName, DisplayAs);
            }

            // Both split flags are always written, even when false, unlike most other flags.
            writer.WriteAttributeString(CanAddSplitName, XmlConvert.ToString(CanAddSplitOnStandardSheet));
            writer.WriteAttributeString(CanSplitRowName, XmlConvert.ToString(CanSplitRowOnModeledSheet));

            if (CanDeleteSplitRowOnModeledSheet.HasValue)
            {
                writer.WriteAttributeString(CanDeleteSplitName, XmlConvert.ToString(CanDeleteSplitRowOnModeledSheet.Value));
            }

            // Enumerates Headers and CellInfo directly, so both must have been set by ReadXml or
            // FromXElement before writing. A header's Id goes under the key plus "Id", which
            // matches the split done when reading.
            foreach (KeyValuePair<string, HeaderInfo> kvpHeader in Headers)
            {
                writer.WriteAttributeString(kvpHeader.Key, kvpHeader.Value.Name);
                if (!string.IsNullOrEmpty(kvpHeader.Value.Id))
                {
                    writer.WriteAttributeString(kvpHeader.Key + HeaderIdAttributeSuffix, kvpHeader.Value.Id);
                }
            }

            foreach (KeyValuePair<string, CellInfo> kvpCell in this.CellInfo)
            {
                // Only values that differ from the defaults are written: a non-editable flag, a
                // non-empty class, formula or note.
                if (!kvpCell.Value.IsEditable)
                {
                    writer.WriteAttributeString(kvpCell.Key + ColumnCanEditPart, "0");
                }

                if (!string.IsNullOrEmpty(kvpCell.Value.ClassAttributes))
                {
                    writer.WriteAttributeString(kvpCell.Key + ColumnClassPart, kvpCell.Value.ClassAttributes);
                }

                if (!string.IsNullOrEmpty(kvpCell.Value.Formula))
                {
                    writer.WriteAttributeString(kvpCell.Key + ColumnFormulaPart, kvpCell.Value.Formula);
                }

                if (!string.IsNullOrEmpty(kvpCell.Value.Note))
                {
                    writer.WriteAttributeString(kvpCell.Key + ColumnCellNotePart, kvpCell.Value.Note);
                }
            }

            if (!IsEditable)
            {
                writer.WriteAttributeString(CanEditAttributeValue, "0");
            }

            if (!string.IsNullOrEmpty(LockCode))
            {
                writer.WriteAttributeString(LockCodeAttributeValue, LockCode);
            }

            if (IsContra)
            {
                writer.WriteAttributeString(IsContraRowAttributeName, XmlConvert.ToString(IsContra));
            }

            // Count is written for children but never read back by either reader.
            if (children?.Count > 0)
            {
                writer.WriteAttributeString(CountAttributeName, XmlConvert.ToString(children.Count));
            }

            writer.WriteValue(Value);
            if (children?.Count > 0)
            {
                foreach (AccountInfo childAccountInfo in children)
                {
                    // Each child only writes its own attributes and content, so the start and end
                    // elements for it are written here.
                    writer.WriteStartElement(RootElementName);
                    childAccountInfo.WriteXml(writer);
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Unlike ReadXml, this reads named attributes by lookup and then scans every attribute
        /// again for header and column data.
        /// </summary>
        private static void InitializeFromXElement(AccountInfo accountInfo, XElement element)
        {
            accountInfo.Id = element.Attribute(IdAttributeName)?.Value;
            accountInfo.RankNumber = element.GetAttributeValue<int>(RankNumberAttributeName);
            // bool.TryParse only accepts "true" or "false" in any case; anything else, or a
            // missing attribute, gives true.
            accountInfo.IsVisible = bool.TryParse(element.Attribute(VisibleAttributeName)?.Value, out bool isVisible) ? isVisible : true;
            accountInfo.IsEditable = bool.TryParse(element.Attribute(CanEditAttributeValue)?.Value, out bool isEditable) ? isEditable : true;
            accountInfo.LockCode = element.Attribute(LockCodeAttributeValue)?.Value;
            accountInfo.DisplayAs = element.Attribute(DisplayAsAttributeName)?.Value;

            // Non-short-circuit &: when TryParse fails the out value is false, so a missing or
            // unparsable attribute gives false.
            accountInfo.CanAddSplitOnStandardSheet = bool.TryParse(element.Attribute(CanAddSplitName)?.Value, out bool canAddSplitOnStandardSheet) & canAddSplitOnStandardSheet;
            accountInfo.CanSplitRowOnModeledSheet = bool.TryParse(element.Attribute(CanSplitRowName)?.Value, out bool canSplitRowOnModeledSheet) & canSplitRowOnModeledSheet;
            // This assigns a plain bool, so after this path the nullable property is never null: a
            // missing attribute becomes false.
            accountInfo.CanDeleteSplitRowOnModeledSheet = bool.TryParse(element.Attribute(CanDeleteSplitName)?.Value, out bool canDeleteSplitRowOnModeledSheet) && canDeleteSplitRowOnModeledSheet;

            var cellInfo = new Dictionary<string, CellInfo>();
            var headers = new Dictionary<string, HeaderInfo>();

            foreach (XAttribute attribute in element.Attributes())
            {
                int canEditPartIndex;
                int classPartIndex;
                int formulaPartIndex;
                int cellNotePartIndex;

                // Here the header prefix is checked before the column parts, so any name starting
                // with "h" or "H" is taken as a header.
                if (attribute.Name.LocalName.StartsWith(HeaderColumnNamePrefix, StringComparison.OrdinalIgnoreCase))
                {
                    int headerIdPartIndex = attribute.Name.LocalName.IndexOf(HeaderIdAttributeSuffix, StringComparison.Ordinal);

                    if (headerIdPartIndex != -1)
                    {
                        AccountInfo.GetHeaderInfo(headers, attribute.Name.LocalName.Substring(0, headerIdPartIndex)).Id = attribute.Value;
                    }
                    else
                    {
                        AccountInfo.GetHeaderInfo(headers, attribute.Name.LocalName).Name = attribute.Value;
                    }
                }
                else
                {
                    canEditPartIndex = attribute.Name.LocalName.IndexOf(ColumnCanEditPart, StringComparison.Ordinal);
                    classPartIndex = attribute.Name.LocalName.IndexOf(ColumnClassPart, StringComparison.Ordinal);
                    formulaPartIndex = attribute.Name.LocalName.IndexOf(ColumnFormulaPart, StringComparison.Ordinal);
                    cellNotePartIndex = attribute.Name.LocalName.IndexOf(ColumnCellNotePart, StringComparison.Ordinal);

                    // Requires index above zero, so the row-level "CanEdit" attribute (index 0) is
                    // not treated as a column; the other parts accept index 0 and would give an
                    // empty key.
                    if (canEditPartIndex > 0)
                    {
                        CellInfo ci = AccountInfo.GetCellInfo(cellInfo, attribute.Name.LocalName.Substring(0, canEditPartIndex));
                        ci.IsEditable = XmlConvert.ToBoolean(attribute.Value);
                    }
                    else if (classPartIndex != -1)
                    {
                        CellInfo ci = AccountInfo.GetCellInfo(cellInfo, attribute.Name.LocalName.Substring(0, classPartIndex));
                        ci.ClassAttributes = attribute.Value;
                    }
                    else if (formulaPartIndex != -1)
                    {
                        CellInfo ci = AccountInfo.GetCellInfo(cellInfo, attribute.Name.LocalName.Substring(0, formulaPartIndex));
                        ci.Formula = attribute.Value;
                    }
                    else if (cellNotePartIndex != -1)
                    {
                        CellInfo ci = AccountInfo.GetCellInfo(cellInfo, attribute.Name.LocalName.Substring(0, cellNotePartIndex));
                        ci.Note = attribute.Value;
                    }
                }
            }

            accountInfo.CellInfo = cellInfo;
            accountInfo.Headers = headers;
            // XElement.Value joins the text of this element and all its descendants and does not
            // trim it.
            accountInfo.Value = element.Value;
            // Recurses through FromXElement for each direct "I" child, so children is always a
            // list (possibly empty) on this path.
            accountInfo.children = element.Elements(RootElementName).Select(FromXElement).ToList();
        }

        /// <summary>
        /// Get-or-create, so several attributes naming the same column key fill one shared
        /// CellInfo.
        /// </summary>
        private static CellInfo GetCellInfo(Dictionary<string, CellInfo> cellInfo, string columnName)
        {
            if (!cellInfo.TryGetValue(columnName, out CellInfo ci))
            {
                ci = new CellInfo();
                cellInfo[columnName] = ci;
            }

            return ci;
        }

        /// <summary>
        /// Same get-or-create pattern as GetCellInfo, so the name attribute and the "Id" attribute
        /// of one header end up on the same HeaderInfo.
        /// </summary>
        private static HeaderInfo GetHeaderInfo(Dictionary<string, HeaderInfo> headers, string columnName)
        {
            if (!headers.TryGetValue(columnName, out HeaderInfo hi))
            {
                hi = new HeaderInfo();
                headers[columnName] = hi;
            }

            return hi;
        }
    }
}
