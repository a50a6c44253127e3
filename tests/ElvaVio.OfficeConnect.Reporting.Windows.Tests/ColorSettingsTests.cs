using System;
using System.Drawing;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Windows.Legacy;
using ElvaVio.OfficeConnect.Reporting.Windows.Wpf;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Tests
{
    /// <summary>
    /// The highlight colours of the settings dialog: the palette's names and colours, and saving them.
    /// </summary>
    public class ColorSettingsTests
    {
        private static readonly ExcelColor[] Palette = { ExcelColor.LightYellow, ExcelColor.LightBlue, ExcelColor.Red, ExcelColor.NoFill };

        public ColorSettingsTests()
        {
            // The user's settings file goes to a folder of this test's own (XDG_CONFIG_HOME under Mono).
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "reporting-windows-tests-" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void TanKeepsItsColourAndNameThroughTheConversions()
        {
            Color tan = ExcelColor.Tan.ToColor();

            Assert.Equal(Color.Tan, tan);
            Assert.Equal(ExcelColor.Tan, tan.ToExcelColor());
            Assert.Equal("Tan", ExcelColor.Tan.ToStringValue());
        }

        /// <summary>
        /// Saving the dialog keeps a stored colour that the palette lacks (here the default fill of
        /// editable cells, and an olive green element fill) when the user picked no other.
        /// </summary>
        [Fact]
        public void SavingKeepsTheStoredColoursThatThePaletteLacks()
        {
            var settings = new ApplicationSettings(PersistedSettingsFactory.CreateUserXmlSettingsProvider());
            settings.ElementCellsFillColor = (int)ExcelColor.OliveGreen;
            Color editable = settings.EditableCellsFillColor;
            var colors = new ColorSettingsViewModel(Palette.Select(c => c.ToColor()), settings, true);

            colors.LabelCellColor = colors.LabelCellColorColors.First(c => (ExcelColor)c.Value == ExcelColor.Red);
            colors.SetSettings();

            Assert.Equal((int)ExcelColor.OliveGreen, settings.ElementCellsFillColor);
            Assert.Equal((int)ExcelColor.Red, settings.LabelCellsFillColor);
            Assert.Equal(editable, settings.EditableCellsFillColor);
        }
    }
}
