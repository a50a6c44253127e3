/*
 * Maps an account node of the planning model to and from XML. Scalar fields are attributes, child
 * accounts are repeated nested "account" elements, and attribute values sit in a wrapped
 * "attributes" list, so a whole account hierarchy deserializes into one tree. Code, not Name or
 * Id, identifies it as an IEntity.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    public class Account : IEntity
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("code")]
        public string Code { get; set; }

        public string UniqueName => Code;

        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// DefaultValue only stops XmlSerializer from writing an attribute whose value equals it.
        /// On reading it assigns nothing.
        /// </summary>
        [XmlAttribute("accountTypeCode")]
        [DefaultValue(AccountType.None)]
        public AccountType AccountType { get; set; }

        [XmlAttribute("dataEntryType")]
        [DefaultValue(DataEntryType.None)]
        public DataEntryType DataEntryType { get; set; }

        [XmlAttribute("description")]
        [DefaultValue("")]
        public string Description { get; set; }

        [XmlAttribute("shortName")]
        [DefaultValue("")]
        public string ShortName { get; set; }

        [XmlAttribute("suppressZeroes")]
        [DefaultValue(YesNo.None)]
        public YesNo SuppressZeroes { get; set; }

        [XmlAttribute("decimalPrecision")]
        [DefaultValue(0)]
        public int DecimalPrecision { get; set; }

        [XmlAttribute("isDefaultRoot")]
        [DefaultValue(YesNo.None)]
        public YesNo IsDefaultRoot { get; set; }

        [XmlAttribute("isAssumption")]
        [DefaultValue(YesNo.None)]
        public YesNo IsAssumption { get; set; }

        [XmlAttribute("isContra")]
        [DefaultValue(false)]
        public bool IsContraAccount { get; set; }

        [XmlAttribute("isTopLevelHierarchy")]
        [DefaultValue(false)]
        public bool IsTopLevelHierarchy { get; set; }

        /// <summary>
        /// XmlSerializer fills this getter-only collection through Add. There is no wrapper
        /// element, so children sit directly inside this account's element.
        /// </summary>
        [XmlElement("account")]
        public Collection<Account> Accounts { get; } = new Collection<Account>();

        [XmlArray("attributes")]
        [XmlArrayItem("attribute")]
        public Collection<ValueAttribute> Attributes { get; } = new Collection<ValueAttribute>();

        public override string ToString()
        {
            // With Name "Revenue" this gives "Account Revenue"; a null or empty Name falls back to
            // the type name.
            if (!string.IsNullOrEmpty(Name))
            {
                return $"Account {Name}";
            }

            return base.ToString();
        }
    }
}
