using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace ElvaVio.Common
{
    /// <summary>
    /// Provides extension methods for a set of useful operation with XML formatted data store in LINQ-to-XML.
    /// </summary>
    public static class XmlExtensions
    {
        /// <summary>
        /// Validates that XML element name the same specified by <paramref name="name"/>.
        /// </summary>
        /// <param name="element">XML element.</param>
        /// <param name="name">Expected element name.</param>
        /// <exception cref="ArgumentNullException"><paramref name="element"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        /// <exception cref="XmlFormatException">Actual element name doesn't equals the normalized <paramref name="name"/>.</exception>
        public static void AssertName([NotNull] this XElement element, [NotNull] string name)
        {
            if (element == null) throw new ArgumentNullException("element");
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Value can't be null or empty.", "name");

            // The comparison is ordinal and case-sensitive on the local name only, so <ns:Order>
            // passes for "Order" whatever its namespace.
            if (string.CompareOrdinal(element.Name.LocalName, name) != 0)
            {
                throw new XmlFormatException(string.Format(CultureInfo.CurrentCulture, "XML element name is incorrect. Expected name is '{0}', actual name is '{1}'.", name, element.Name.LocalName));
            }
        }

        /// <summary>
        /// Gets value of the specified attribute of XML element converted to type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">Expected type of return value.</typeparam>
        /// <param name="element">XML element. Can't be null or empty.</param>
        /// <param name="name">Attribute name. Can't be null or empty.</param>
        /// <returns>Value of the specified attribute of XML element converted to type <typeparamref name="T"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="element"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.
        /// <para>-or-</para>
        /// Value is null or empty.</exception>
        /// <exception cref="XmlFormatException">XML element doesn't have an attribute with the specified <paramref name="name"/>.
        /// <para>-or-</para>
        /// Attributes value can't be converted to <typeparamref name="T"/>.</exception>
        public static T GetAttributeValue<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicMethods | DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.PublicEvents | DynamicallyAccessedMemberTypes.Interfaces)] T>([NotNull] this XElement element, [NotNull] string name) where T : struct
        {
            if (element == null) throw new ArgumentNullException("element");
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Value can't be null or empty.", "name");

            // A present but empty attribute passes this call and is then rejected by GetValue, so
            // a required value must be both present and non-empty.
            var attributeText = GetAttributeValue(element, name);
            return GetValue<T>(attributeText);
        }

        /// <summary>
        /// Gets value of the specified attribute of XML element converted to type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">Expected type of return value.</typeparam>
        /// <param name="element">XML element. Can't be null or empty.</param>
        /// <param name="name">Attribute name. Can't be null or empty.</param>
        /// <param name="defaultValue">A value that will be returned if an expected attribute is missed.</param>
        /// <returns>Value of the specified attribute of XML element converted to type <typeparamref name="T"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="element"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.
        /// <para>-or-</para>
        /// Value is null or empty.</exception>
        /// <exception cref="XmlFormatException">Attributes value can't be converted to type <typeparamref name="T"/>.</exception>
        public static T GetAttributeValue<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicMethods | DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.PublicEvents | DynamicallyAccessedMemberTypes.Interfaces)] T>([NotNull] this XElement element, [NotNull] string name, T defaultValue) where T : struct
        {
            if (element == null) throw new ArgumentNullException("element");
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Value can't be null or empty.", "name");

            var attribute = element.Attribute(name);
            // defaultValue is used only when the attribute is absent. An attribute that is present
            // but empty (name="") still throws, whereas the XmlReader overload returns
            // defaultValue for it.
            if (attribute == null) return defaultValue;

            return GetValue<T>(attribute.Value);
        }

        /// <summary>
        /// Gets value of the specified attribute of XML element converted to the corresponding nullable structure type.
        /// </summary>
        /// <typeparam name="T">Expected type of return value.</typeparam>
        /// <param name="element">XML element. Can't be null or empty.</param>
        /// <param name="name">Attribute name. Can't be null or empty.</param>
        /// <returns>Value of the specified attribute of XML element converted to the corresponding nullable structure type.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="element"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.
        /// <para>-or-</para>
        /// Value is null or empty.</exception>
        /// <exception cref="XmlFormatException">Attributes value can't be converted to type <typeparamref name="T"/>.</exception>
        public static T? GetNullableAttributeValue<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicMethods | DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.PublicEvents | DynamicallyAccessedMemberTypes.Interfaces)] T>([NotNull] this XElement element, [NotNull] string name) where T : struct
        {
            if (element == null) throw new ArgumentNullException("element");
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Value can't be null or empty.", "name");

            var attribute = element.Attribute(name);
            // Only an absent attribute gives null; an empty one throws. The XmlReader overload
            // returns null in both cases.
            if (attribute == null) return null;

            return GetValue<T>(attribute.Value);
        }

        /// <summary>
        /// Gets value of the specified attribute of XML element.
        /// </summary>
        /// <param name="element">XML element. Can't be null or empty.</param>
        /// <param name="name">Attribute name. Can't be null or empty.</param>
        /// <returns>Value of the specified attribute of XML element.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="element"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.
        /// <para>-or-</para>
        /// Value is null or empty.</exception>
        /// <exception cref="XmlFormatException">XML element doesn't have an attribute with the specified <paramref name="name"/>.</exception>
        public static string GetAttributeValue([NotNull] this XElement element, [NotNull] string name)
        {
            if (element == null) throw new ArgumentNullException("element");
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Value can't be null or empty.", "name");

            var attribute = element.Attribute(name);
            if (attribute == null)
            {
                throw new XmlFormatException(string.Format(CultureInfo.CurrentCulture, "Expected attribute '{0}' wasn't found on the XML element.", name));
            }

            // An empty attribute value is returned as "" without any error.
            return attribute.Value;
        }

        /// <summary>
        /// Gets value of the specified attribute of XML element.
        /// </summary>
        /// <param name="element">XML element. Can't be null or empty.</param>
        /// <param name="name">Attribute name. Can't be null or empty.</param>
        /// <param name="defaultValue">A value that will be returned if the specified attribute is missed.</param>
        /// <returns>If the specified attribute presents on <paramref name="element"/> the its value; otherwise <paramref name="defaultValue"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="element"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.
        /// <para>-or-</para>
        /// Value is null or empty.</exception>
        public static string GetAttributeValue([NotNull] this XElement element, [NotNull] string name, string defaultValue)
        {
            if (element == null) throw new ArgumentNullException("element");
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Value can't be null or empty.", "name");

            var attribute = element.Attribute(name);

            // An attribute present with an empty value returns "", not defaultValue.
            return attribute != null ? attribute.Value : defaultValue;
        }

        /// <summary>
        /// Gets value of the specified XML element converted to type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">Expected type of return value.</typeparam>
        /// <param name="element">XML element. Can't be null or empty.</param>
        /// <returns>Value of the specified XML element converted to type <typeparamref name="T"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="element"/> is null.</exception>
        /// <exception cref="XmlFormatException">Element's value can't be converted to <typeparamref name="T"/>.</exception>
        public static T GetValue<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicMethods | DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.PublicEvents | DynamicallyAccessedMemberTypes.Interfaces)] T>([NotNull] this XElement element) where T : struct
        {
            if (element == null) throw new ArgumentNullException("element");
            // An empty element such as <Count/> gives default(T), for example 0 for int. The
            // attribute overloads throw for an empty value instead. element.Value joins the text
            // of all descendants, so <A><B>1</B><C>2</C></A> is read as "12".
            if (string.IsNullOrEmpty(element.Value)) return default(T);

            return GetValue<T>(element.Value);
        }

        /// <summary>
        /// Returns the first child element of this container in document order that has matching <paramref name="name"/>. Throws exception if no matching element found.
        /// </summary>
        /// <param name="container">The container to examine for the child element.</param>
        /// <param name="name">A System.Xml.Linq.XName object that contains the name of the child element to match.</param>
        /// <returns>The matching child element.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="container"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        /// <exception cref="XmlFormatException">Element matching <paramref name="name"/> can't be found.</exception>
        public static XElement GetElement(this XContainer container, string name)
        {
            if (container == null) throw new ArgumentNullException("container");
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Value can't be null or empty.", "name");

            // The string converts to an XName with no namespace, so a child in a default namespace
            // is not found and this throws. Only direct children are searched, and when names
            // repeat, the first in document order wins.
            var element = container.Element(name);
            if (element == null)
            {
                throw new XmlFormatException(string.Format(CultureInfo.CurrentCulture, "Expected element '{0}' wasn't found within the XML element.", name));
            }

            return element;
        }

        /// <summary>
        /// Gets child element with specifed <paramref name="name"/> or adds new one if it isn't exist.
        /// </summary>
        /// <param name="container">Parent element.</param>
        /// <param name="name">Element's name.</param>
        /// <returns>Child element with specifed <paramref name="name"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="container"/> is null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is null.</exception>
        public static XElement GetOrAddElement(this XContainer container, XName name)
        {
            if (container == null) throw new ArgumentNullException("container");
            if (name == null) throw new ArgumentNullException("name");

            // An existing first match is reused. Otherwise a new, empty element is appended as the
            // last child. Because the full XName is used, the namespace must match.
            var element = container.Element(name);
            if (element == null)
            {
                element = new XElement(name);
                container.Add(element);
            }

            return element;
        }

        /// <summary>
        /// Gets value of a child element specified by <paramref name="elementName"/> of <paramref name="container"/> converted to type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">Value wanted type.</typeparam>
        /// <param name="container">Parent element.</param>
        /// <param name="elementName">Child element name.</param>
        /// <returns>Value of a child element specified by <paramref name="elementName"/> of <paramref name="container"/> converted to type <typeparamref name="T"/>.
        /// <para>-or-</para>
        /// Default value of type <typeparamref name="T"/> if child element with corresponding name can't be found.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="container"/> is null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="elementName"/> is null.</exception>
        public static T GetElementValue<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicMethods | DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.PublicEvents | DynamicallyAccessedMemberTypes.Interfaces)] T>([NotNull] this XContainer container, [NotNull] string elementName) where T : struct
        {
            if (container == null) throw new ArgumentNullException("container");
            if (elementName == null) throw new ArgumentNullException("elementName");

            var element = container.Element(elementName);
            // A missing child gives default(T), but a child that is present and empty throws from
            // GetValue. This differs from GetValue(XElement), which returns default(T) for an
            // empty element.
            return element != null
                       ? GetValue<T>(element.Value)
                       : default(T);
        }

        /// <summary>
        /// Reads element's content as an instance of type <typeparamref name="T"/>. After the call, the reader is positioned on the end element or content after the element.
        /// </summary>
        /// <typeparam name="T">Value wanted type.</typeparam>
        /// <param name="reader">XML reader.</param>
        /// <returns>Element's content as an instance of type <typeparamref name="T"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="reader"/> is null.</exception>
        /// <exception cref="XmlFormatException">Element's content is empty or can't be converted to type <typeparamref name="T"/>.</exception>
        public static T GetElementValue<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicMethods | DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.PublicEvents | DynamicallyAccessedMemberTypes.Interfaces)] T>([NotNull] this XmlReader reader) where T : struct
        {
            if (reader == null) throw new ArgumentNullException("reader");

            // ReadElementString moves to content first and then reads past the end tag. It throws
            // XmlException if the element has child elements, and on <A/> it returns "", which
            // GetValue rejects.
            return GetValue<T>(reader.ReadElementString());
        }

        /// <summary>
        /// Gets value of the specified attribute of XML element converted to type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">Value wanted type.</typeparam>
        /// <param name="reader">XML reader.</param>
        /// <param name="attributeName">An attribute name.</param>
        /// <returns>Value of the specified attribute of XML element converted to type <typeparamref name="T"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="reader"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="attributeName"/> is null or empty.</exception>
        /// <exception cref="XmlFormatException">Attribute with the specified name wasn't found or is empty.
        /// <para>-or-</para>
        /// Attribute's value couldn't be converted to type <typeparamref name="T"/>.</exception>
        public static T GetAttributeValue<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicMethods | DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.PublicEvents | DynamicallyAccessedMemberTypes.Interfaces)] T>([NotNull] this XmlReader reader, [NotNull] string attributeName) where T : struct
        {
            if (reader == null) throw new ArgumentNullException("reader");
            if (string.IsNullOrEmpty(attributeName)) throw new ArgumentException("Value can't be null or empty.", "attributeName");

            // GetAttribute returns null for an absent attribute, so absent and empty both end in
            // the same "Value is null or empty" XmlFormatException. The reader has to be on the
            // element, and its position does not change.
            return GetValue<T>(reader.GetAttribute(attributeName));
        }

        /// <summary>
        /// Gets value of the specified attribute of XML element.
        /// </summary>
        /// <typeparam name="T">Value wanted type.</typeparam>
        /// <param name="reader">XML reader.</param>
        /// <param name="name">Attribute name. Can't be null or empty.</param>
        /// <param name="defaultValue">A value that will be returned if the specified attribute is missed.</param>
        /// <returns>Value of the specified attribute of XML element converted to type <typeparamref name="T"/>.
        /// <para>-or-</para>
        /// <paramref name="defaultValue"/> if value of the attribute specified by <paramref name="name"/> is null or empty.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="reader"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        /// <exception cref="XmlFormatException">Attribute's value couldn't be converted to type <typeparamref name="T"/>.</exception>
        public static T GetAttributeValue<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicMethods | DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.PublicEvents | DynamicallyAccessedMemberTypes.Interfaces)] T>([NotNull] this XmlReader reader, [NotNull] string name, T defaultValue) where T : struct
        {
            if (reader == null) throw new ArgumentNullException("reader");
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Value can't be null or empty.", "name");

            var attributeText = reader.GetAttribute(name);
            // Both an absent attribute (GetAttribute returns null) and an empty one give
            // defaultValue here.
            return string.IsNullOrEmpty(attributeText) ? defaultValue : GetValue<T>(attributeText);
        }

        /// <summary>
        /// Gets value of the specified attribute of XML element converted to the corresponding nullable structure type.
        /// </summary>
        /// <typeparam name="T">Expected type of return value.</typeparam>
        /// <param name="reader">XML reader.</param>
        /// <param name="name">Attribute name. Can't be null or empty.</param>
        /// <returns>Value of the specified attribute of XML element converted to the corresponding nullable structure type.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="reader"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or empty.</exception>
        /// <exception cref="XmlFormatException">Attributes value can't be converted to type <typeparamref name="T"/>.</exception>
        public static T? GetNullableAttributeValue<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicMethods | DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.PublicEvents | DynamicallyAccessedMemberTypes.Interfaces)] T>([NotNull] this XmlReader reader, [NotNull] string name) where T : struct
        {
            if (reader == null) throw new ArgumentNullException("reader");
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Xml element name can't be null or empty.", "name");

            var attributeText = reader.GetAttribute(name);
            // An absent and an empty attribute both map to null; any other text must convert or
            // the call throws.
            return string.IsNullOrEmpty(attributeText) ? (T?)null : GetValue<T>(attributeText);
        }

        /// <summary>
        /// Gets collection of elements with specified name at <paramref name="reader"/> current position.
        /// When the method returns <paramref name="reader"/> is positioned after the collection element.
        /// </summary>
        /// <typeparam name="T">A type of output items.</typeparam>
        /// <param name="reader">Xml reader which is positioned at item with specified in <paramref name="itemName"/> name.</param>
        /// <param name="itemName">Name of items.</param>
        /// <param name="readAction">A delegate which creates a new typed object using XML from <paramref name="reader"/>.</param>
        /// <returns>Collection of elements with specified name.</returns>
        /// <remarks><paramref name="readAction"/> should returns with <paramref name="reader"/> positioned after the item's closing tag.</remarks>
        /// <exception cref="ArgumentNullException"><paramref name="reader"/> is null.
        /// <para>-or-</para>
        /// <paramref name="readAction"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException"><paramref name="itemName"/> is null or empty.</exception>
        public static IEnumerable<T> GetCollection<T>([NotNull] this XmlReader reader, [NotNull] string itemName, [NotNull] Func<XmlReader, T> readAction)
        {
            if (reader == null) throw new ArgumentNullException("reader");
            if (string.IsNullOrEmpty(itemName)) throw new ArgumentException("Value can't be null or empty.", "itemName");
            if (readAction == null) throw new ArgumentNullException("readAction");

            // The checks above sit outside the iterator so that bad arguments throw when
            // GetCollection is called. Inside ReadCollectionItems they would wait until the first
            // MoveNext.
            return ReadCollectionItems(reader, itemName, readAction);
        }

        /// <summary>
        /// Gets collection of elements with specified name at <paramref name="reader"/> current position.
        /// </summary>
        /// <typeparam name="T">A type of output items.</typeparam>
        /// <param name="reader">Xml reader which is positioned at item with specified in <paramref name="itemName"/> name.</param>
        /// <param name="itemName">Name of items.</param>
        /// <param name="create">A delegate which creates a new typed object.</param>
        /// <returns>Collection of elements with specified name.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="reader"/> is null.
        /// <para>-or-</para>
        /// <paramref name="create"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException"><paramref name="itemName"/> is null or empty.</exception>
        public static IEnumerable<T> GetCollection<T>([NotNull] this XmlReader reader, [NotNull] string itemName, [NotNull] Func<T> create) where T : IXmlSerializable
        {
            if (create == null) throw new ArgumentNullException("create");

            return GetCollection(reader, itemName, xmlReader =>
                                                       {
                                                           var obj = create();
                                                           if (obj != null)
                                                           {
                                                               // ReadXml has the same duty as readAction: it must
                                                               // consume the item's element, including its end tag.
                                                               obj.ReadXml(xmlReader);
                                                           }

                                                           return obj;
                                                       });
        }

        /// <summary>
        /// Gets collection of elements with specified name at <paramref name="reader"/> current position.
        /// </summary>
        /// <typeparam name="T">A type of output items.</typeparam>
        /// <param name="reader">Xml reader which is positioned at item with specified in <paramref name="itemName"/> name.</param>
        /// <param name="itemName">Name of items.</param>
        /// <returns>Collection of elements with specified name.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="reader"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="itemName"/> is null or empty.</exception>
        public static IEnumerable<T> GetCollection<T>([NotNull] this XmlReader reader, [NotNull] string itemName) where T : IXmlSerializable, new()
        {
            // A new instance is built for every item that is read.
            return GetCollection(reader, itemName, () => new T());
        }

        /// <summary>
        /// Creates an object with <paramref name="create"/> and lets it read itself from the element at
        /// <paramref name="reader"/> current position; like the items of <see cref="GetCollection{T}(XmlReader, string, Func{T})"/>,
        /// it must consume the element, including its end tag.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="reader">Xml reader which is positioned at the object's element.</param>
        /// <param name="create">Creates the empty object.</param>
        /// <returns>The object read.</returns>
        public static T ToObject<T>([NotNull] this XmlReader reader, [NotNull] Func<T> create) where T : IXmlSerializable
        {
            if (reader == null) throw new ArgumentNullException("reader");
            if (create == null) throw new ArgumentNullException("create");

            var obj = create();
            obj.ReadXml(reader);
            return obj;
        }

        /// <summary>
        /// Writes <see cref="IXmlSerializable"/> collection (ignores element tags).
        /// </summary>
        /// <typeparam name="T">A type of elements of <paramref name="set"/>.</typeparam>
        /// <param name="writer">Xml writer.</param>
        /// <param name="set">Elements collection.</param>
        /// <param name="elementName">Name of collection elements. Can't be null or empty.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="elementName"/> is null or empty.</exception>
        public static void WriteEnumerable<T>([NotNull] this XmlWriter writer, [CanBeNull] IEnumerable<T> set, [NotNull] string elementName) where T : IXmlSerializable
        {
            // elementName becomes a single wrapper around the whole set, and no per-item tag is
            // written. Each item's WriteXml must therefore write its own element, or the items'
            // content runs together inside the wrapper.
            WriteEnumerable<T>(writer, set, elementName, (xmlWriter, item) => item.WriteXml(xmlWriter));
        }

        /// <summary>
        /// Writes <see cref="IXmlSerializable"/> collection (writes the specified collection tag <paramref name="elementName"/> and then elements using its <see cref="IXmlSerializable.WriteXml"/> method).
        /// </summary>
        /// <typeparam name="T">A type of elements of <paramref name="set"/>.</typeparam>
        /// <param name="writer">Xml writer.</param>
        /// <param name="set">Elements collection.</param>
        /// <param name="collectionName">Name of collection tag.</param>
        /// <param name="elementName">Name of collection elements. Can't be null or empty.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer"/> is null.</exception>
        public static void WriteEnumerable<T>([NotNull] this XmlWriter writer, [CanBeNull] IEnumerable<T> set, string collectionName, string elementName) where T : IXmlSerializable
        {
            // collectionName wraps the set, and each item is placed inside its own elementName
            // tag. Here WriteXml writes only the item's attributes and content.
            WriteEnumerable<T>(writer, set, collectionName, (xmlWriter, item) =>
                                                                {
                                                                    xmlWriter.WriteStartElement(elementName);
                                                                    item.WriteXml(xmlWriter);
                                                                    xmlWriter.WriteEndElement();
                                                                });
        }

        /// <summary>
        /// Writes collection of items using specified writeAction for item.
        /// </summary>
        /// <typeparam name="T">A type of elements of <paramref name="set"/>.</typeparam>
        /// <param name="writer">Xml writer.</param>
        /// <param name="set">Elements collection.</param>
        /// <param name="elementName">Name of collection elements. Can't be null or empty.</param>
        /// <param name="writeAction">A delegate which writes specified item using <see cref="XmlWriter"/>.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer"/> is null.
        /// <para>-or-</para>
        /// <paramref name="writeAction"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="elementName"/> is null or empty.</exception>
        /// <remarks>The method skips writing if <paramref name="set"/> is null.</remarks>
        public static void WriteEnumerable<T>([NotNull] this XmlWriter writer, [CanBeNull] IEnumerable<T> set, [NotNull] string elementName, [NotNull] Action<XmlWriter, T> writeAction)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            // A null set writes nothing, not even the wrapper element, while an empty set writes
            // an empty wrapper such as <Items />. Because this return comes before the remaining
            // checks, a null set also skips validation of writeAction and elementName.
            if (set == null) return;
            if (writeAction == null) throw new ArgumentNullException("writeAction");
            if (string.IsNullOrEmpty(elementName)) throw new ArgumentException("Value can't be null or empty.", "elementName");

            // writeAction must leave the writer at the depth it found it. The WriteEndElement
            // below closes whatever element is open at that point.
            writer.WriteStartElement(elementName);
            foreach (var item in set)
            {
                writeAction(writer, item);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes content.
        /// </summary>
        /// <param name="writer">Xml writer.</param>
        /// <param name="content">Data to write.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer"/> is null.
        /// <para>-or-</para>
        /// <paramref name="content"/> is null.
        /// </exception>
        /// <remarks>It processes only string, XNode, XAttribute and collections.</remarks>
        public static void Write([NotNull] this XmlWriter writer, [NotNull, ItemCanBeNull] params object[] content)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            if (content == null) throw new ArgumentNullException("content");

            // With params, Write(writer, null) passes a null array and throws above. Write(writer,
            // (object)null) passes an array holding one null, which WriteContent ignores.
            WriteContent(writer, content);
        }

        /// <summary>
        /// Returns a value indicating whether the root element of an XML <paramref name="xmlDocument"/> is represented by <paramref name="expectedRootName"/>.
        /// </summary>
        /// <param name="xmlDocument">XML document.</param>
        /// <param name="expectedRootName">Expected root element name.</param>
        /// <returns>Returns <value>true</value> if the root element of an XML <paramref name="xmlDocument"/> is represented by <paramref name="expectedRootName"/>; otherwise <value>false</value>.</returns>
        public static bool RootNameEquals(this XDocument xmlDocument, string expectedRootName)
        {
            // A null document or a document without a root gives false instead of throwing. Only
            // the local name is compared, so the root's namespace is ignored.
            var rootElement = xmlDocument?.Root;
            if (rootElement == null) return false;

            return rootElement.Name.LocalName.EqualsOrdinal(expectedRootName);
        }

        /// <summary>
        /// This is an iterator, so no node is read until the caller enumerates the result, and then
        /// each item is read only as MoveNext reaches it. The caller must enumerate once, fully,
        /// while the reader is still on the collection element; enumerating a second time reads
        /// from wherever the reader is then.
        /// </summary>
        private static IEnumerable<T> ReadCollectionItems<T>(XmlReader reader, string itemName, Func<XmlReader, T> readAction)
        {
            // A self-closing collection such as <Items/> has no end tag, so ReadStartElement
            // followed by ReadEndElement would fail. Skip moves past it and the sequence is empty.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
            }
            else
            {
                // This consumes the collection's start tag and throws XmlException if the reader
                // is not on an element.
                reader.ReadStartElement();
                // This skips whitespace, comments and processing instructions, so the loop starts
                // on the first item, on text, or on the end tag.
                reader.MoveToContent();

                // None means the end of the input, so a truncated document stops the loop here
                // instead of spinning.
                while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // This comparison is ordinal and case-sensitive, and only the local name
                        // is checked, so an item in any namespace matches. Child elements with
                        // other names are skipped together with their whole subtree.
                        if (reader.LocalName == itemName)
                        {
                            // readAction must leave the reader past the item's end tag. If it
                            // leaves the reader on the item's start tag, the loop sees the same
                            // element again and yields it again without end.
                            yield return readAction(reader);
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }
                    else
                    {
                        // Text and CDATA directly inside the collection are not items and are
                        // passed over.
                        reader.Skip();
                    }

                    // Moving to content again keeps the loop condition from stopping on whitespace
                    // between items.
                    reader.MoveToContent();
                }
                // This consumes the collection's end tag, so the reader ends up after the
                // collection, as the summary promises. If the loop stopped because the input ran
                // out (None), there is no end tag and this call throws XmlException.
                reader.ReadEndElement();
            }
        }

        private static T GetValue<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicMethods | DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.PublicEvents | DynamicallyAccessedMemberTypes.Interfaces)] T>(string text) where T : struct
        {
            // Only null and "" are rejected here; whitespace-only text goes on to conversion.
            // Neither message names the text or the target type.
            if (string.IsNullOrEmpty(text)) throw new XmlFormatException("Value is null or empty.");

            T value;
            if (!ConversionUtility.TryConvertValue(text, out value))
            {
                throw new XmlFormatException("XML content doesn't match the expected type.");
            }

            return value;
        }

        /// <summary>
        /// The checks run in a fixed order, and anything that matches none of them is dropped
        /// silently. This covers null, empty strings, numbers, dates and other non-XML objects, so
        /// they are not written at all.
        /// </summary>
        private static void WriteContent(XmlWriter writer, object content)
        {
            var node = content as XNode;
            if (node != null)
            {
                node.WriteTo(writer);
                return;
            }

            // Strings must be checked before IEnumerable, because a string is also IEnumerable.
            // Checked later, it would be walked char by char, and each char would then be dropped.
            var text = content as string;
            if (!string.IsNullOrEmpty(text))
            {
                // WriteString escapes markup characters such as < and &, so the text is written as
                // text and never as markup.
                writer.WriteString(text);
                return;
            }

            var attr = content as XAttribute;
            if (attr != null)
            {
                // XmlWriter accepts an attribute only while a start tag is still open, so an
                // XAttribute must come before any node or text of that element. Passing the
                // namespace keeps a namespaced attribute in its namespace, and the writer picks
                // the prefix.
                writer.WriteAttributeString(attr.Name.LocalName, attr.Name.NamespaceName, attr.Value);
                return;
            }

            var contentArray = content as object[];
            if (contentArray != null)
            {
                foreach (var item in contentArray)
                {
                    WriteContent(writer, item);
                }

                return;
            }

            var enumerable = content as IEnumerable;
            if (enumerable != null)
            {
                // This flattens any other sequence, for example the result of a LINQ query over
                // XElement, applying the same rules to each item.
                foreach (var item in enumerable)
                {
                    WriteContent(writer, item);
                }

                return;
            }
        }
    }
}
