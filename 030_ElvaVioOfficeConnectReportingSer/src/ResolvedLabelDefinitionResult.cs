using ElvaVio.Reporting.Common;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// The resolved value result an id set.
    /// </summary>
    public class ResolvedLabelDefinitionResult
    {
        /// <summary>
        /// Keyed by label definition, so lookups rely on its equality; a later add for the same key
        /// overwrites the earlier value.
        /// </summary>
        private readonly Dictionary<LabelDefinition, string> labelDefinitions =
              new Dictionary<LabelDefinition, string>();

        /// <summary>
        /// Adds the label definition value.
        /// </summary>
        /// <param name="labelDefinition">The label definition.</param>
        /// <param name="resolvedValue">The label value.</param>
        public void AddLabelDefinitionValue(LabelDefinition labelDefinition, string resolvedValue)
        {
            if (labelDefinition == null)
            {
                throw new ArgumentNullException(nameof(labelDefinition));
            }

            // Null values are allowed and stored.
            labelDefinitions[labelDefinition] = resolvedValue;
        }

        /// <summary>
        /// Gets the label definition value.
        /// </summary>
        /// <param name="labelDefinition">The label definition.</param>
        /// <returns>The value.</returns>
        public string GetLabelDefinitionValue(LabelDefinition labelDefinition)
        {
            if (labelDefinition == null)
            {
                throw new ArgumentNullException(nameof(labelDefinition));
            }

            // A missing key yields null, the same as a stored null value, so callers cannot tell
            // the two apart.
            labelDefinitions.TryGetValue(labelDefinition, out string value);
            return value;
        }
    }
}
