namespace ElvaVio.Reporting.Common
{
    /// <summary>
    /// Values follow declaration order, starting with Element as zero.
    /// </summary>
    public enum LabelType
    {
        Element,
        System,
        Instance,
        // Other names the label types go by; each shares the value of the type it names.
        ReportElement = Element,
        ElementLabel = Element,
        Report = Element,
        SystemDefined = System,
        SystemVariable = System,
        InstanceLabel = Instance,
        SingleInstance = Instance
    }
}
