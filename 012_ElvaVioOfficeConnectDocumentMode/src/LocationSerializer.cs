/*
 * Turns a spreadsheet location into an XML element tree and back. Writing wraps a location through
 * the explicit conversion, then WriteXml emits a "Location" element whose "locationInfo" child
 * LocationInfoToXml builds. Reading starts from the parameterless constructor: ReadXml parses the
 * element, rebuilds the info through LocationInfoFromXml and hands it to LocationFactory. Both
 * directions switch on the kind of info, with the identity element first and then the book, sheet,
 * cell address, category or reference key that kind carries; a cell reference nests a second
 * locationInfo element for its cell. ToLocation returns whatever location the last construction or
 * read left in the single field.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    /// <summary>
    /// Writes the <see cref="Location"/> of a <see cref="Part"/> to XML as a "Location" element
    /// and reads it back. The element holds the location info: its identity, and the book, sheet,
    /// cell address, category and reference key that the info kind carries.
    /// </summary>
    internal sealed class LocationSerializer
    {
        private const string LocationElementName = "Location";
        private const string LocationInfoElementName = "locationInfo";
        private const string SheetElementName = "sheet";
        private const string BookAttributeName = "book";
        private const string SheetKeyAttributeName = "key";
        private const string SheetIndexAttributeName = "index";
        private const string SheetNameAttributeName = "name";
        private const string CategoryAttributeName = "category";
        /// <summary>
        /// Shares the text "key" with the sheet key, but it sits on the locationInfo element rather
        /// than the sheet element, so the two never collide.
        /// </summary>
        private const string ReferenceKeyAttributeName = "key";

        /// <summary>
        /// Set by the wrapping constructor for writing, or replaced by each ReadXml; it stays null
        /// after the parameterless constructor until a read.
        /// </summary>
        private Location location;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationSerializer"/> class to read a
        /// location.
        /// </summary>
        public LocationSerializer()
        {
        }

        private LocationSerializer(Location location)
        {
            this.location = location;
        }

        /// <summary>
        /// Wraps a location for writing; a null location gives a null serializer.
        /// </summary>
        /// <param name="location">The location.</param>
        public static explicit operator LocationSerializer(Location location)
        {
            // Returning null for null lets callers convert an optional location without a check of
            // their own.
            return location == null ? null : new LocationSerializer(location);
        }

        /// <summary>
        /// Gets the location that was wrapped or read.
        /// </summary>
        /// <returns>The location.</returns>
        public Location ToLocation()
        {
            return this.location;
        }

        /// <summary>
        /// Writes the "Location" element.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            new XElement(LocationElementName, LocationInfoToXml(this.location.LocationInfo)).WriteTo(writer);
        }

        /// <summary>
        /// Reads the "Location" element the reader is on, and leaves the reader after it.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // XNode.ReadFrom consumes the whole current node, which moves the reader past the
            // element's end tag; the cast needs the reader to be positioned on an element.
            var element = (XElement)XNode.ReadFrom(reader);
            var infoElement = element.Element(LocationInfoElementName)
                ?? throw new XmlException("The location element has no location info.");
            this.location = LocationFactory.Create(LocationInfoFromXml(infoElement));
        }

        private static XElement LocationInfoToXml(ILocationInfo locationInfo)
        {
            // The identity always comes first because the reader uses its location type to choose
            // which attributes and children to look for.
            var element = new XElement(LocationInfoElementName, locationInfo.Identity.ToXml());
            switch (locationInfo)
            {
                // A cell reference keeps its integer key as an attribute and recurses to write its
                // cell's info as a nested locationInfo element.
                case CellReferenceLocationInfo referenceInfo:
                    element.Add(
                        new XAttribute(ReferenceKeyAttributeName, referenceInfo.Key),
                        LocationInfoToXml(referenceInfo.CellLocationInfo));
                    break;
                case CellLocationInfo cellInfo:
                    element.Add(
                        new XAttribute(CategoryAttributeName, cellInfo.Category.Id),
                        cellInfo.CellAddress.ToXml(),
                        SheetToXml(cellInfo.SheetLocationInfo));
                    break;
                case SheetLocationInfo sheetInfo:
                    element.Add(SheetToXml(sheetInfo));
                    break;
                // A book's name goes on the locationInfo element itself, while a sheet or cell
                // keeps its book name on its sheet element.
                case BookLocationInfo bookInfo:
                    AddBookName(element, bookInfo.BookName);
                    break;
                default:
                    throw new NotSupportedException("Location info of type " + locationInfo.GetType().Name + " can't be serialized.");
            }

            return element;
        }

        private static ILocationInfo LocationInfoFromXml(XElement element)
        {
            var identityElement = element.Element(LocationInfoIdentity.XmlElementName)
                ?? throw new XmlException("The location info has no identity.");
            var identity = SpreadsheetLocationInfoIdentity.FromXml(identityElement);
            // Only the Book case uses this attribute; the other kinds take the book name from the
            // sheet element.
            string bookName = (string)element.Attribute(BookAttributeName);
            switch (identity.LocationType)
            {
                case LocationType.Book:
                    return new BookLocationInfo(bookName);
                case LocationType.Sheet:
                    return SheetFromXml(element.Element(SheetElementName));
                case LocationType.Cell:
                case LocationType.Row:
                case LocationType.Column:
                    var sheet = SheetFromXml(element.Element(SheetElementName));
                    var category = new LocationCategory((string)element.Attribute(CategoryAttributeName));
                    var cellAddress = CellAddress.FromXml(element.Element(CellAddress.XmlElementName));
                    // Rows and columns are read from a full cell address: a row keeps only
                    // cellAddress.Row and a column keeps only cellAddress.Column.
                    if (identity.LocationType == LocationType.Row)
                    {
                        return new RowLocationInfo(cellAddress.Row, sheet.SheetInfo, sheet.BookLocationInfo?.BookName, category);
                    }

                    if (identity.LocationType == LocationType.Column)
                    {
                        return new ColumnLocationInfo(cellAddress.Column, sheet.SheetInfo, sheet.BookLocationInfo?.BookName, category);
                    }

                    return new CellLocationInfo(cellAddress, sheet.SheetInfo, sheet.BookLocationInfo?.BookName, category);
                case LocationType.CellReference:
                    // The invariant culture makes the key parse the same way under any current
                    // culture, so "42" reads back as 42.
                    int key = int.Parse((string)element.Attribute(ReferenceKeyAttributeName), NumberStyles.Integer, CultureInfo.InvariantCulture);
                    // The nested element holds the referenced cell. The same method reads it, and
                    // the result must be a CellLocationInfo for the cast to succeed.
                    var cellLocationInfo = (CellLocationInfo)LocationInfoFromXml(element.Element(LocationInfoElementName));
                    return new CellReferenceLocationInfo(key, cellLocationInfo);
                default:
                    throw new NotSupportedException("Location type " + identity.LocationType + " can't be read.");
            }
        }

        private static XElement SheetToXml(SheetLocationInfo sheetLocationInfo)
        {
            var sheetInfo = sheetLocationInfo.SheetInfo;
            var element = new XElement(
                SheetElementName,
                new XAttribute(SheetKeyAttributeName, sheetInfo.SheetKey),
                new XAttribute(SheetIndexAttributeName, sheetInfo.SheetIndex));
            // The name attribute is optional, and SheetFromXml reads a missing one as a null name.
            if (sheetInfo.SheetName != null)
            {
                element.Add(new XAttribute(SheetNameAttributeName, sheetInfo.SheetName));
            }

            AddBookName(element, sheetLocationInfo.BookLocationInfo?.BookName);
            return element;
        }

        private static SheetLocationInfo SheetFromXml(XElement element)
        {
            if (element == null)
            {
                throw new XmlException("The location info has no sheet.");
            }

            // XAttribute wrote the key and index in XmlConvert's culture-independent formats, so
            // XmlConvert parses them back symmetrically.
            var sheetInfo = new SheetInfo(
                XmlConvert.ToGuid((string)element.Attribute(SheetKeyAttributeName)),
                XmlConvert.ToInt32((string)element.Attribute(SheetIndexAttributeName)),
                (string)element.Attribute(SheetNameAttributeName));
            return new SheetLocationInfo(sheetInfo, (string)element.Attribute(BookAttributeName));
        }

        private static void AddBookName(XElement element, string bookName)
        {
            // Leaving out the attribute for a null name makes the readers' string casts yield null
            // again, so a null book name survives the round trip.
            if (bookName != null)
            {
                element.Add(new XAttribute(BookAttributeName, bookName));
            }
        }
    }
}
