using System.Collections.Generic;
using ElvaVio.Reporting.Common;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Tests
{
    public class ReportLabelTests
    {
        /// <summary>
        /// A label whose "}" comes before its "{" is kept as plain text, once.
        /// </summary>
        [Fact]
        public void TextWithABraceOutOfOrderIsKeptOnce()
        {
            var label = ReportLabel.CreateLabel("Total } {", new Dictionary<string, LabelDefinition>());

            Assert.Equal("Total }} {{", label.TokenizedText);
        }
    }
}
