/*
 * Identifies a spreadsheet location purely by its LocationType, so two identities are equal
 * exactly when their types match. The hash is the type's integer value, which keeps equality and
 * hashing consistent. The identity is written to XML as an element whose type attribute holds that
 * integer, and FromXml reads it back.
 */
using System;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    public class SpreadsheetLocationInfoIdentity : LocationInfoIdentity
    {
        public const string IdAttributeName = "type";
        
        public LocationType LocationType { get; private set; }
        
        internal SpreadsheetLocationInfoIdentity(LocationType locationType)
        {
            LocationType = locationType;
        }

        /// <summary>
        /// Accepts the type as integer text: "5" gives Cell, "abc" fails parsing, and "7" parses
        /// but is not a defined value. The last two each throw ArgumentException, with different
        /// messages.
        /// </summary>
        public SpreadsheetLocationInfoIdentity(string locationType)
        {
            int locationTypeInt;
            if (!int.TryParse(locationType, out locationTypeInt))
            {
                throw new ArgumentException("Invalid location type value.", "locationType");
            }
            if (!Enum.IsDefined(typeof(LocationType), locationTypeInt))
            {
                throw new ArgumentException("Undefined location type value.", "locationType");
            }
            LocationType = (LocationType)locationTypeInt;
        }

        public override bool Equals(Identity other)
        {
            var otherSpreadsheetLocationInfoIdentity = other as SpreadsheetLocationInfoIdentity;

            // Any identity that is not a spreadsheet one, including null, is unequal.
            if ((object)otherSpreadsheetLocationInfoIdentity == null)
            {
                return false;
            }

            return otherSpreadsheetLocationInfoIdentity.LocationType == LocationType;
        }

        protected override int GetHashCodeInternal()
        {
            return (int)LocationType;
        }
        
        public static SpreadsheetLocationInfoIdentity FromXml(XElement locationInfoIdentityElement)
        {
            return new SpreadsheetLocationInfoIdentity((LocationType)locationInfoIdentityElement.GetAttributeValue<int>(IdAttributeName));
        }

        public override XElement ToXml()
        {
            return new XElement(XmlElementName,
                    new XAttribute(IdAttributeName, (int)LocationType));
        }
    }
}
