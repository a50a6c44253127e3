/*
 * Holds a column's identifying metadata, serialized to JSON under short property names, and gives
 * it value equality.
 */
namespace ElvaVio.Planning.Client.ExcelPlanning
{
    using System;
    using System.ComponentModel;

    using Newtonsoft.Json;

    using ElvaVio.Common;

    public class ColumnMeta : IEquatable<ColumnMeta>
    {
        [JsonProperty("i")]
        public string Id { get; set; }

        [JsonProperty("s")]
        public int? RelativeTimeslot { get; set; }

        /// <summary>
        /// Serialized through BoolToIntConverter, with false declared as the default value.
        /// </summary>
        [JsonProperty("a")]
        [DefaultValue(false)]
        [JsonConverter(typeof(BoolToIntConverter))]
        public bool IsActuals { get; set; }

        [JsonProperty("sl")]
        public int StratumLevel { get; set; }

        [JsonProperty("av")]
        public int AttributeValue { get; set; }

        [JsonProperty("da")]
        public string DisplayAsType { get; set; }

        public override bool Equals(object obj)
        {
            var objAsColumnMeta = obj as ColumnMeta;

            if (objAsColumnMeta == null)
            {
                return false;
            }

            return Equals(objAsColumnMeta);
        }

        public override int GetHashCode()
        {
            // Hashes the same five properties that Equals compares. DisplayAsType is left out of
            // both, so two metas that differ only in it are equal.
            return GeneralUtility.CombineHashCodes(
                Id,
                RelativeTimeslot,
                StratumLevel,
                IsActuals,
                AttributeValue);
        }

        public bool Equals(ColumnMeta other)
        {
            if (other == null)
            {
                return false;
            }

            // Ids are compared ordinally and RelativeTimeslot by nullable equality, so two null
            // timeslots match but null and 0 do not.
            return Id.Equals(other.Id, StringComparison.Ordinal) && 
                RelativeTimeslot.Equals(other.RelativeTimeslot) &&
                IsActuals == other.IsActuals &&
                StratumLevel == other.StratumLevel &&
                AttributeValue == other.AttributeValue;
        }
    }
}
