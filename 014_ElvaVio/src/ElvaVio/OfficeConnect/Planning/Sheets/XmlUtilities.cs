/*
 * DOM helpers for reading server XML. They find the first element with a tag name, read the first
 * text child of an element, and run a callback on the first child of a given node type. They also
 * pull the feeder text out of a response. getTextContents and getFistChild build on
 * onFirstChildAction, which reports what it finds only through the callback.
 */
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using System;
using System.IO;
using System.Xml;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    public static class XmlUtilities
    {
        /// <summary>
        /// Logs and returns true exactly when obj is null. A non-null object returns false without
        /// logging.
        /// </summary>
        public static bool ifNullogErrorFalse(object obj, string msg)
        {
            if (obj == null)
            {
                Logger.WriteError("Error in XML Doc content: {0}", msg);
            }

            return obj == null;
        }

        /// <summary>
        /// Returns the first element in document order whose qualified name equals name, or null.
        /// GetElementsByTagName already matches on the qualified name, so the loop normally takes
        /// its first item.
        /// </summary>
        public static XmlElement gotoFirstElmentByName(XmlDocument dom, string name)
        {
            if (dom == null)
            {
                throw new ArgumentNullException("dom");
            }

            XmlElement val = null;

            XmlNodeList lst = dom.GetElementsByTagName(name);

            if (lst != null && lst.Count > 0)
            {
                foreach (XmlElement elem in lst)
                {
                    if (elem.Name == name)
                    {
                        val = elem;
                        break;
                    }
                }
            }

            return val;
        }
        /// <summary>
        /// Performs the same search limited to the descendants of the given element; the element
        /// itself is never returned.
        /// </summary>
        public static XmlElement gotoFirstElmentByName(XmlElement dom, string name)
        {
            if (dom == null)
            {
                throw new ArgumentNullException("dom");
            }

            XmlElement val = null;

            XmlNodeList lst = dom.GetElementsByTagName(name);

            if (lst != null && lst.Count > 0)
            {
                foreach (XmlElement elem in lst)
                {
                    if (elem.Name == name)
                    {
                        val = elem;
                        break;
                    }
                }
            }

            return val;
        }

        public static XmlElement getSheetElement(XmlDocument dom)
        {
            return gotoFirstElmentByName(dom, "Sheet");
        }

        /// <summary>
        /// Only a direct Text child counts. CDATA, whitespace and text inside nested elements are
        /// ignored, and the result is null when no such child exists.
        /// </summary>
        public static string getText(XmlElement e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            string val = null;

            foreach (XmlNode node in e.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Text)
                {
                    val = node.Value;
                    break;
                }
            }

            return val;
        }

        /// <summary>
        /// Calls func on the first direct child of the given type and stops. The returned string is
        /// null; callers capture their result in the callback.
        /// </summary>
        public static string onFirstChildAction(XmlElement element, XmlNodeType type, Action<XmlNode> func)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            string val = null;

            XmlNodeList nodeList = element.ChildNodes;

            foreach (XmlNode node in nodeList)
            {
                if (node.NodeType == type)
                {
                    func(node);
                    break;
                }
            }

            return val;
        }

        public static string getTextContents(XmlElement e)
        {
            string val = null;

            XmlUtilities.onFirstChildAction(e, XmlNodeType.Text, delegate (XmlNode n)
            {
                val = n.Value;
            });

            return val;
        }

        /// <summary>
        /// Returns the first element child, or null when there is none. A null element throws from
        /// onFirstChildAction.
        /// </summary>
        public static XmlElement getFistChild(XmlElement e)
        {
            XmlNode ch = null;

            onFirstChildAction(e, XmlNodeType.Element, delegate (XmlNode n)
            {
                ch = n;
            });

            return (XmlElement)ch;
        }

        /// <summary>
        /// Selects response/output/Sheet/feeder from the document root and returns the inner text
        /// of its first child node. A missing feeder, or a feeder with no children, gives null.
        /// Malformed XML makes LoadXml throw XmlException.
        /// </summary>
        public static string carveFeederJsonFromResponse(string xml)
        {
            string val = null;

            using (StringReader sr = new StringReader(xml))
            {
                XmlDocument dom = new XmlDocument();
                dom.XmlResolver = null;
                dom.LoadXml(xml);

                XmlNode fjnode = dom.SelectSingleNode("response/output/Sheet/feeder");

                if ((fjnode != null ) 
                    && (fjnode.ChildNodes[0] != null) 
                    && (fjnode.ChildNodes[0].InnerText != null))
                {
                    val = fjnode.ChildNodes[0].InnerText;
                }
            }

            return val;

        }
    }
}
