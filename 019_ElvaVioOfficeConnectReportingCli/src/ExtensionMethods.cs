namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.CSharp.RuntimeBinder;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.Excel;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

    /// <summary>
    /// Extension methods for Office interop types.
    /// </summary>
    internal static class ExtensionMethods
    {
        #region Custom xml methods

        /// <summary>
        /// Converts a GUID to a string suitable for use as a Custom XML Part ID
        /// </summary>
        /// <param name="value">The GUID.</param>
        public static string ToCustomXmlPartId(this Guid value)
        {
            // The "B" format gives the braced, hyphenated, lowercase GUID form, which is the ID
            // form passed to SelectByID.
            return value.ToString("B", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets Microsoft.Office.Core.CustomXMLPart.
        /// </summary>
        /// <param name="customXmlParts">
        /// The custom xml parts.
        /// </param>
        /// <param name="customXmlPartId">
        /// The custom xml part id.
        /// </param>
        /// <returns>
        /// The Microsoft.Office.Core.CustomXMLPart.
        /// </returns>
        public static CustomXMLPart GetCustomXmlPart(this CustomXMLParts customXmlParts, Guid customXmlPartId)
        {
            if (customXmlParts == null)
            {
                throw new ArgumentNullException("customXmlParts");
            }
            // An empty GUID returns null without querying the parts, so callers must handle null
            // both for an empty ID and for an ID with no matching part.
            return customXmlPartId.Equals(Guid.Empty) ? null : customXmlParts.SelectByID(customXmlPartId.ToCustomXmlPartId());
        }

        /// <summary>
        /// Replaces the xml within a custom xml part.
        /// </summary>
        /// <param name="customXmlPart">
        /// The custom xml part.
        /// </param>
        /// <param name="xmlDocument">
        /// The xml document.
        /// </param>
        public static void ReplaceXml(this _CustomXMLPart customXmlPart, XDocument xmlDocument)
        {
            if (customXmlPart == null)
            {
                throw new ArgumentNullException("customXmlPart");
            }

            if (xmlDocument == null)
            {
                throw new ArgumentNullException("xmlDocument");
            }

            // Append the child nodes of the top level node in the new document to the custom xml part
            // We don't replace the Document Element because that would replace the namespace
            foreach (CustomXMLNode customXmlNode in customXmlPart.DocumentElement.ChildNodes.OfType<CustomXMLNode>().ToList())
            {
                // Existing children are removed first so the new content replaces the old content
                // rather than being added to it.
                customXmlPart.DocumentElement.RemoveChild(customXmlNode);
            }

            // Only element and text children of the new root are copied, and comments and
            // processing instructions are dropped. The new document must have a root.
            foreach (XNode node in xmlDocument.Root.Nodes())
            {
                XElement element = node as XElement;
                if (element != null)
                {
                    // Each element goes in as its serialized XML, subtree included.
                    customXmlPart.DocumentElement.AppendChildSubtree(node.ToString());
                }
                else
                {
                    XText textNode = node as XText;
                    if (textNode != null)
                    {
                        customXmlPart.DocumentElement.AppendChildNode(string.Empty, string.Empty, MsoCustomXMLNodeType.msoCustomXMLNodeText, textNode.Value);
                    }
                }
            }

            // Update the existing attributes and remove those that are no longer present
            var attributesToRemove = new List<CustomXMLNode>();
            // Attributes are matched by local name only, so a namespaced attribute and an
            // unprefixed one with the same local name count as the same attribute.
            foreach (CustomXMLNode customXmlAttribute in customXmlPart.DocumentElement.Attributes)
            {
                XAttribute attribute = xmlDocument.Root.Attribute(customXmlAttribute.BaseName);
                if (attribute != null)
                {
                    customXmlAttribute.NodeValue = attribute.Value;
                }
                else
                {
                    // Removals are collected here and done after the loop so the Attributes
                    // collection is not changed while it is being enumerated.
                    attributesToRemove.Add(customXmlAttribute);
                }
            }

            foreach (CustomXMLNode customXmlNode in attributesToRemove)
            {
                customXmlPart.DocumentElement.RemoveChild(customXmlNode);
            }

            // Names are read after the removals, so this set holds only the attributes that were
            // kept. Any other attribute of the new root is appended with an empty namespace.
            var oldAttributeNames = new HashSet<string>(customXmlPart.DocumentElement.Attributes.OfType<CustomXMLNode>().Select(n => n.BaseName));
            foreach (XAttribute newAttribute in xmlDocument.Root.Attributes().Where(a => !oldAttributeNames.Contains(a.Name.LocalName)))
            {
                customXmlPart.DocumentElement.AppendChildNode(newAttribute.Name.LocalName, string.Empty, MsoCustomXMLNodeType.msoCustomXMLNodeAttribute, newAttribute.Value);
            }

            // Wipe out the undo stack since modifying the custom xml parts can break undo like crazy
            dynamic dynamicApplication = customXmlPart.Application;
            // The part's Application is not typed as the Excel Application, so the call is bound
            // at run time. It fails with a RuntimeBinderException if the host object is not an
            // Excel Application.
            ClearUndo(dynamicApplication);
        }

        /// <summary>
        /// Clears the undo.
        /// </summary>
        /// <param name="application">
        /// The application.
        /// </param>
        public static void ClearUndo(this Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }
            application.OnUndo(string.Empty, string.Empty);
        }

        #endregion Custom xml methods

        #region Range font and interior helpers

        /// <summary>
        /// This value counts as white only when paired with an automatic or none color index (see
        /// IsWhiteOrAutomaticColor).
        /// </summary>
        private const int WhiteColor = 376926741;

        /// <summary>
        /// Sets the interior color of the range.
        /// </summary>
        /// <param name="range">
        /// The range.
        /// </param>
        /// <param name="format">
        /// The format.
        /// </param>
        public static void SetInteriorColor(this Range range, RangeFormat format)
        {
            Throw.IfNull(range, "range");
            Throw.IfNull(format, "format");

            // For white with an automatic or none index, the index is written instead of the
            // color, so the range keeps automatic or no fill rather than an explicit white.
            if (IsWhiteOrAutomaticColor(format))
            {
                range.Interior.ColorIndex = (XlColorIndex)format.ColorIndex;
            }
            else if (format.Color != default(int))
            {
                // A Color of 0 means unset and falls through to the index. If both are 0, the
                // range is left unchanged. The color is written as a hex string, the same form
                // GetInteriorColor parses back.
                range.Interior.Color = string.Format(CultureInfo.InvariantCulture, "{0:x}", format.Color);
            }
            else if (format.ColorIndex != default(int))
            {
                range.Interior.ColorIndex = (XlColorIndex)format.ColorIndex;
            }
        }
        
        /// <summary>
        /// Sets the color of the font.
        /// </summary>
        /// <param name="range">
        /// The range.
        /// </param>
        /// <param name="format">
        /// The format.
        /// </param>
        public static void SetFontColor(this Range range, RangeFormat format)
        {
            Throw.IfNull(range, "range");
            Throw.IfNull(format, "format");

            // Same precedence as SetInteriorColor: white with an automatic or none index, then an
            // explicit color, then the index.
            if (IsWhiteOrAutomaticColor(format))
            {
                range.Font.ColorIndex = (XlColorIndex)format.ColorIndex;
            }
            else if (format.Color != default(int))
            {
                range.Font.Color = string.Format(CultureInfo.InvariantCulture, "{0:x}", format.Color);
            }
            else if (format.ColorIndex != default(int))
            {
                range.Font.ColorIndex = (XlColorIndex)format.ColorIndex;
            }
        }

        /// <summary>
        /// Gets the interior color.
        /// </summary>
        /// <param name="range">
        /// The range.
        /// </param>
        public static RangeFormat GetInteriorColor(this Range range)
        {
            Throw.IfNull(range, "range");

            // The color is read back as a string and parsed as hex, which matches how the setters
            // write it. A value that is not hex makes int.Parse throw.
            return new RangeFormat(int.Parse(range.Interior.Color.ToString(), NumberStyles.HexNumber, null), (int)(XlColorIndex)range.Interior.ColorIndex);
        }
        
        /// <summary>
        /// Gets the color of the font.
        /// </summary>
        /// <param name="range">
        /// The range.
        /// </param>
        public static RangeFormat GetFontColor(this Range range)
        {
            Throw.IfNull(range, "range");

            return new RangeFormat(int.Parse(range.Font.Color.ToString(), NumberStyles.HexNumber, null), (int)(XlColorIndex)range.Font.ColorIndex);
        }

        private static bool IsWhiteOrAutomaticColor(RangeFormat format)
        {
            // Both conditions are required, because a white color with any other index is written
            // as an explicit color.
            return format.Color == WhiteColor && (format.ColorIndex == (int)XlColorIndex.xlColorIndexAutomatic || format.ColorIndex == (int)XlColorIndex.xlColorIndexNone);
        }

        #endregion Range font and interior helpers
    }
}
