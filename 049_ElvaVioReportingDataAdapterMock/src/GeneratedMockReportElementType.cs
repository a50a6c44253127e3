using System.Collections.Generic;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.Reporting.DataAdapter.Mock;

/// <summary>
/// Represents an element type derived from the <see cref="ReportElementType"/> class, used for testing purposes.
/// </summary>
public class GeneratedMockReportElementType : ReportElementType
{
    /// <summary>
    /// Initializes an instance of the <see cref="GeneratedMockReportElementType"/> class.
    /// </summary>
    /// <param name="identity">The identity for report element instances of this type.</param>
    /// <param name="name">The name of the test model type.</param>
    public GeneratedMockReportElementType(MockReportElementTypeIdentity identity, string name)
        : base(identity, name)
    {
    }

    /// <summary>
    /// Initializes an instance of the <see cref="GeneratedMockReportElementType"/> class.
    /// </summary>
    /// <param name="identity">The identity for report element instances of this type.</param>
    /// <param name="name">The name of the test model type.</param>
    /// <param name="requiredTypeInfo">Additional operations needed to use this element type.</param>
    public GeneratedMockReportElementType(MockReportElementTypeIdentity identity, string name, RequiredElementTypeSetInfo requiredTypeInfo)
        : base(identity, name)
    {
        // The constructor without this argument leaves RequiredTypeSetInfo null.
        this.RequiredTypeSetInfo = requiredTypeInfo;
    }

    /// <summary>
    /// Gets the information about the additional operations needed to use this element type.
    /// </summary>
    public override RequiredElementTypeSetInfo RequiredTypeSetInfo { get; protected set; }

    /// <summary>
    /// Gets the <see cref="IEnumerable{T}"/> of <see cref="ReportElementLabelDefinition"/> objects that represent the supported labels associated with provider instances.
    /// </summary>
    public override IEnumerable<ReportElementLabelDefinition> SupportedLabels
    {
        get
        {
            // A new array is built on every read, so callers never share or modify a cached set.
            // Label ids 1 and 2 must stay in step with the cases in GetLabelDisplayName.
            return new[]
            {
                new ReportElementLabelDefinition(BuiltInLabel.Name, 0, this.Id),
                new ReportElementLabelDefinition(BuiltInLabel.Description, 0, this.Id)
            };
        }
    }

    /// <summary>
    /// Gets usually well-known element type for which this element type was created. This can be used to facilitate dynamic element type creation and replacement.
    /// </summary>
    public override KnownElementType KnownElementType
    {
        get
        {
            // The cast throws InvalidCastException if this instance was built with an identity
            // that is not a MockReportElementTypeIdentity.
            var identity = (MockReportElementTypeIdentity)base.Id;
            switch (identity.EntityType)
            {
                case EntityType.Calendar:
                    return KnownElementType.Calendar;
                case EntityType.Context:
                    return KnownElementType.Context;
                // Every entity type other than Calendar and Context maps to None, so new entity
                // types need no change here.
                default:
                    return KnownElementType.None;
            }
        }
    }

    /// <summary>
    /// Gets the element label display name associated for the specified identifier.
    /// </summary>
    /// <param name="id">The identifier for which to retrieve the element label informational data.</param>
    /// <returns>
    /// Returns a string that represents the generic element label name associated with the identifier.
    /// </returns>
    public override string GetLabelDisplayName(int id)
    {
        // Ids match the label definitions in SupportedLabels. For a type named "Account", id 1
        // gives "Account Name" and id 2 gives "Account Description".
        switch (id)
        {
            case BuiltInLabel.Name:
                return this.Name + " Name";
            case BuiltInLabel.Description:
                return this.Name + " Description";
            // Any other id yields an empty string rather than an exception.
            default:
                return string.Empty;
        }
    }
}
