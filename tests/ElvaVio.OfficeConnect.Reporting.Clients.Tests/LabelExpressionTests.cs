using System;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Tests
{
    /// <summary>
    /// Before a label expression is applied, the labels in braces that the report does not know
    /// are listed, and the user is asked whether to apply it anyway.
    /// </summary>
    public class LabelExpressionTests
    {
        private static readonly string[] Definitions = { "{Period}", "{Account Name}" };

        [Theory]
        [InlineData("Sales for {Period}")]
        [InlineData("{Account Name} in {Period} ({Bogus})", "{Bogus}")]
        [InlineData("{Period} {Unclosed", "{Unclosed")]
        [InlineData("{Bad {Period}", "{Bad ")]
        [InlineData("stray} {Period}", "stray}")]
        [InlineData("{Period}|{Bogus}", "{Bogus}")]
        [InlineData("Sales for|{Bogus}|{Period}", "{Bogus}")]
        public void UnknownLabelsAreListed(string expression, params string[] unknown)
        {
            Assert.Equal(unknown, LabelExpressionValidator.ValidateLabelExpression(expression.Replace("|", Environment.NewLine), Definitions));
        }
    }
}
