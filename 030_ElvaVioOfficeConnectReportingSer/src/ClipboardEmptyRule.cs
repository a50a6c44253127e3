using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// The clipboard empty rule
    /// </summary>
    /// <seealso cref="IBusinessRule" />
    public class ClipboardEmptyRule : IBusinessRule
    {
        /// <summary>
        /// The clipboard client
        /// </summary>
        private readonly IClipboardClient<CopyDefinitionInfo> clipboardClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClipboardEmptyRule"/> class.
        /// </summary>
        /// <param name="clipboardClient">The clipboard client.</param>
        /// <exception cref="System.ArgumentNullException">clipboardClient</exception>
        public ClipboardEmptyRule(IClipboardClient<CopyDefinitionInfo> clipboardClient)
        {
            // The client is queried on every IsValid call, so the rule reflects the clipboard at
            // validation time, not at construction.
            this.clipboardClient = clipboardClient ?? throw new ArgumentNullException(nameof(clipboardClient));
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </returns>
        public RuleResult IsValid()
        {
            // Invalid whenever the clipboard client reports empty; the message tells the user
            // there is nothing to paste.
            var isValid = !this.clipboardClient.IsEmpty;

            // ErrorMessage stays null on success so callers can test it alongside IsValid.
            return new RuleResult { IsValid = isValid, ErrorMessage = isValid ? null : Strings.CopiedDataNotFound };
        }
    }
}
