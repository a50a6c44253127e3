/*
 * Holds a non-empty display text together with a non-empty set of label definitions, and rejects
 * either argument at construction with an ArgumentException when it is missing or empty.
 */
using System;
using System.Collections.Generic;

using ElvaVio.Common;


namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class LabelTypeInfo
    {
        public string DisplayText { get; }

        public IEnumerable<LabelDefinitionInfo> Labels { get; }

        public LabelTypeInfo(string text, IEnumerable<LabelDefinitionInfo> labels)
        {
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(text));
            }

            if (labels.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(labels));
            }

            DisplayText = text;
            // The sequence reference is kept as given, so later changes to a mutable collection
            // the caller passed in show through Labels.
            Labels = labels;
        }
    }
}
