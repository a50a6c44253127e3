using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Helpers of the data classes: deep copies, equality of values and collections, and
    /// serialization.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Compares two values: both null, or equal by Equals.
        /// </summary>
        public static bool CheckEquals(object first, object second)
        {
            if (ReferenceEquals(first, second))
            {
                return true;
            }

            if (first == null || second == null)
            {
                return false;
            }

            // Collections (arrays and lists) compare item by item.
            if (first is ICollection firstItems && second is ICollection secondItems && !(first is string))
            {
                if (firstItems.Count != secondItems.Count)
                {
                    return false;
                }

                IEnumerator other = secondItems.GetEnumerator();
                foreach (object item in firstItems)
                {
                    other.MoveNext();
                    if (!CheckEquals(item, other.Current))
                    {
                        return false;
                    }
                }

                return true;
            }

            return first.Equals(second);
        }

        /// <summary>
        /// Compares two lists item by item.
        /// </summary>
        public static bool CheckEquals<T>(IList<T> first, IList<T> second)
        {
            return CheckEquals((object)first, (object)second);
        }

        /// <summary>
        /// Returns a deep copy of the value (through ICloneable), or null.
        /// </summary>
        public static T GetClone<T>(T value)
            where T : class, ICloneable
        {
            return value?.Clone() as T;
        }

        /// <summary>
        /// Returns a deep copy of the object, or null.
        /// </summary>
        public static T CloneObject<T>(T value)
            where T : class, ICloneable
        {
            return value?.Clone() as T;
        }

        /// <summary>
        /// Returns a list of deep copies of the items, or null.
        /// </summary>
        public static List<T> CloneList<T>(List<T> list)
            where T : ICloneable
        {
            if (list == null)
            {
                return null;
            }

            var result = new List<T>(list.Count);
            foreach (T item in list)
            {
                result.Add(item == null ? item : (T)item.Clone());
            }

            return result;
        }

        /// <summary>
        /// Returns an array of the given element type holding copies of the items (deep copies of
        /// cloneable items), or null.
        /// </summary>
        public static Array CloneArray(Array array, Type elementType)
        {
            if (array == null)
            {
                return null;
            }

            Array result = Array.CreateInstance(elementType, array.Length);
            for (int i = 0; i < array.Length; i++)
            {
                object item = array.GetValue(i);
                result.SetValue(item is ICloneable cloneable ? cloneable.Clone() : item, i);
            }

            return result;
        }

        /// <summary>
        /// Returns a list of copies of the items (deep copies of cloneable items), or null.
        /// </summary>
        public static ArrayList CloneArrayList(ArrayList list)
        {
            if (list == null)
            {
                return null;
            }

            var result = new ArrayList(list.Count);
            foreach (object item in list)
            {
                result.Add(item is ICloneable cloneable ? cloneable.Clone() : item);
            }

            return result;
        }

        /// <summary>
        /// Converts the rounding of the earlier folio format to the rounding of the reports; the
        /// powers of ten that reports do not offer keep the value as it is.
        /// </summary>
        public static Rounding ConvertToRounding(RoundTo roundTo)
        {
            if (roundTo == RoundTo.None || !Enum.IsDefined(typeof(Rounding), (int)roundTo))
            {
                return Rounding.None;
            }

            return (Rounding)(int)roundTo;
        }

        /// <summary>
        /// Writes the object as XML.
        /// </summary>
        public static string XmlSerializeObjectToString(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            var serializer = new XmlSerializer(value.GetType());
            var builder = new StringBuilder();
            using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { Indent = false }))
            {
                serializer.Serialize(writer, value);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Writes the object to the stream in binary form.
        /// </summary>
        public static void BinarySerializeObjectToFile(Stream stream, object value)
        {
            new BinaryFormatter().Serialize(stream, value);
        }

        /// <summary>
        /// Reads an object written by <see cref="BinarySerializeObjectToFile"/>.
        /// </summary>
        public static object BinaryDeserializeObjectFromFile(Stream stream)
        {
            return new BinaryFormatter().Deserialize(stream);
        }
    }
}
