using ElvaVio.Common;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Every request serializes under a "call" root. The method name below tells the calls apart.
    /// </summary>
    [XmlRoot("call")]
    public class AccountRequest : XmlRequest<AccountResponse>
    {
        /// <summary>
        /// ApiName is internal so other code in the assembly can refer to the same method name.
        /// </summary>
        internal const string ApiName = "exportAccounts";
        protected override string InternalMethodName
        {
            get
            {
                return ApiName;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating side properties that should
        /// be included to the account container
        /// </summary>
        [XmlElement("include")]
        public AccountInclude Include { get; set; }

        /// <summary>
        /// Determines whether this instance has an include section.
        /// </summary>
        /// <returns>
        /// <c>true</c> if include section is not null; otherwise, <c>false</c>.
        /// </returns>
        public bool ShouldSerializeInclude()
        {
            // Without this check, a null Include would be left out of the XML anyway. The method
            // makes that omission explicit.
            return this.Include != null;
        }

        /// <summary>
        /// Gets or sets a value indicating sheet ID.
        /// If set exports Accounts from a specified sheet and subsheets.
        /// Used to retrieve account container that is generated for the sheet.
        /// If not set, exports account dimension.
        /// </summary>
        [XmlElement("sheet")]
        public AccountSheet Sheet { get; set; }
    }
}
