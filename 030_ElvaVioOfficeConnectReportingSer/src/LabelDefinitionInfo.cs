namespace ElvaVio.OfficeConnect.Reporting.Services
{
  using System;
  using ElvaVio.Reporting.Common;

  /// <summary>
  /// Label Definition information class that encapsulates both the label definition name
  /// and the label definition.
  /// </summary>
  public class LabelDefinitionInfo
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="LabelDefinitionInfo"/> class.
    /// </summary>
    /// <param name="text">Display text.</param>
    /// <param name="labelDefinition">Actual label definition.</param>
    public LabelDefinitionInfo(string text, LabelDefinition labelDefinition)
    {
      // Display text must be non-empty, because it is what the user sees for this label.
      if (string.IsNullOrEmpty(text))
      {
        throw new ArgumentException("Value can't be null or empty.", "text");
      }

      this.DisplayText = text;
      // Both values are fixed at construction; the null check here means LabelDefinition is never
      // null afterwards.
      this.LabelDefinition = labelDefinition ?? throw new ArgumentNullException("labelDefinition");
    }

    /// <summary>
    /// Gets the Label display text.
    /// </summary>
    public string DisplayText { get; }

    /// <summary>
    /// Gets the Label Definition.
    /// </summary>
    public LabelDefinition LabelDefinition { get; }
  }
}
