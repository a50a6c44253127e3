using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Validate whether the clipboard is empty or not
    /// </summary>
    public class ClipboardEmptyRule : IBusinessRule
    {
        private readonly IClipboardClient<CopyDefinitionInfo> clipboardClient;

        /// <summary>
        /// Initialize ClipboardEmptyRule
        /// </summary>
        /// <param name="clipboardClient"></param>
        public ClipboardEmptyRule(IClipboardClient<CopyDefinitionInfo> clipboardClient)
        {
            this.clipboardClient = clipboardClient ?? throw new ArgumentNullException("clipboardClient");
        }

       /// <summary>
       /// Validate clipboar is empty or not
       /// </summary>
       /// <returns>Returns RuleResult</returns>
        public RuleResult IsValid()
        {
            // The rule reports only whether anything is held. It does not look at what the
            // clipboard contents are or whether they can be pasted.
            bool isValid = !this.clipboardClient.IsEmpty;

            return new RuleResult()
            {
                IsValid = isValid,
                ErrorMessage = isValid ? (string)null : Strings.CopiedDataNotFound
            };
        }
    }
}
