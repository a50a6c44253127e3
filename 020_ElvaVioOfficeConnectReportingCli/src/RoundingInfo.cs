using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// A rounding option with its display name and the sample number rounded by it, split into the
    /// integral and decimal parts.
    /// </summary>
    public sealed class RoundingInfo
    {
        public RoundingInfo(Rounding rounding, string name, string sampleRoundedNumberIntegral, string sampleRoundedNumberDecimal)
        {
            Rounding = rounding;
            Name = name;
            SampleRoundedNumberIntegral = sampleRoundedNumberIntegral;
            SampleRoundedNumberDecimal = sampleRoundedNumberDecimal;
        }

        public Rounding Rounding { get; }

        public string Name { get; }

        public string SampleRoundedNumberIntegral { get; }

        public string SampleRoundedNumberDecimal { get; }
    }
}
