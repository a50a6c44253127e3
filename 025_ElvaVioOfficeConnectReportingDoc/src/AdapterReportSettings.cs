/*
 * Pairs a data adapter id with that adapter's report settings, and serializes them to XML and
 * makes deep copies. Reading takes the adapterId attribute first because that id decides which
 * settings object AdapterObjectCreator builds for the nested reportSettings element. Writing emits
 * the same attribute and a reportSettings child.
 */
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	public class AdapterReportSettings : IXmlSerializable, IDeepCloneable<AdapterReportSettings>
	{
		private const string AdapterIdAttributeName = "adapterId";

		private const string ReportSettingsElementName = "reportSettings";

		public int AdapterId
		{
			get;
			private set;
		}

		public IReportSettings ReportSettings
		{
			get;
			private set;
		}

		public AdapterReportSettings()
		{
		}

		public AdapterReportSettings(int adapterId, IReportSettings reportSettings)
			: this()
		{
			AdapterId = adapterId;
			ReportSettings = (reportSettings ?? throw new ArgumentNullException("reportSettings"));
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			reader.MoveToContent();
			AdapterId = reader.GetAttributeValue<int>("adapterId");
			// An empty element carries no settings, so the reader is moved past it and
			// ReportSettings keeps its current value: null after the parameterless constructor.
			if (reader.IsEmptyElement)
			{
				reader.Skip();
				return;
			}
			reader.ReadStartElement();
			// Stops at the wrapper's end tag or at the end of input; text and comment nodes are
			// skipped.
			while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
			{
				if (reader.NodeType != XmlNodeType.Element)
				{
					reader.Skip();
					continue;
				}
				string localName;
				if ((localName = reader.LocalName) != null && localName == "reportSettings")
				{
					ReportSettings = AdapterObjectCreator.CreateReportSettings(AdapterId, reader);
				}
				else
				{
					reader.Skip();
				}
				reader.Read();
			}
			reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}
			// The attribute is written first, so the writer must sit on an open start element. The
			// reportSettings element is written even when ReportSettings is null, and then stays
			// empty.
			writer.WriteAttributeString("adapterId", XmlConvert.ToString(AdapterId));
			writer.WriteStartElement("reportSettings");
			ReportSettings?.WriteXml(writer);
			writer.WriteEndElement();
		}

		public AdapterReportSettings DeepClone()
		{
			return new AdapterReportSettings
			{
				AdapterId = AdapterId,
				ReportSettings = ReportSettings?.DeepClone()
			};
		}
	}
}
