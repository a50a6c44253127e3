/*
 * Holds a decimal paired with a validity flag: constructed values are always valid, while the
 * default instance is invalid, and equality and hashing use both fields.
 */
using System;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public readonly struct ReportValue : IEquatable<ReportValue>
    {
        /// <summary>
        /// Default leaves IsValid false and Value zero, so it differs from new ReportValue(0m).
        /// </summary>
        internal static readonly ReportValue InvalidValue = default(ReportValue);

        public decimal Value { get; }

        public bool IsValid { get; }

        public ReportValue(decimal value)
        {
            Value = value;
            IsValid = true;
        }

        public override bool Equals(object obj) => obj is ReportValue v && Equals(v);

        public bool Equals(ReportValue other) => IsValid == other.IsValid && Value == other.Value;

        public override int GetHashCode() => GeneralUtility.CombineHashCodes(IsValid, Value);

        public static bool operator ==(ReportValue left, ReportValue right) => left.Equals(right);

        public static bool operator !=(ReportValue left, ReportValue right) => !left.Equals(right);
    }
}
