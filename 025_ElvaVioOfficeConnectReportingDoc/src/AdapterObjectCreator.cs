/*
 * Obtains report settings and identities for a data adapter id from the shared
 * DataAdapterDefinitionProvider instance, and rejects negative ids. The reader overload first gets
 * an empty settings object for that adapter and then lets it read itself from the XML.
 */
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;
using System.Xml;
using System.Xml.Linq;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	internal static class AdapterObjectCreator
	{
		private static readonly DataAdapterDefinitionProvider adapterDefinitionProvider = DataAdapterDefinitionProvider.Instance;

		public static IReportSettings CreateReportSettings(int adapterId, XmlReader reader)
		{
			IReportSettings reportSettings = CreateReportSettings(adapterId);
			reportSettings.ReadXml(reader);
			return reportSettings;
		}

		public static IReportSettings CreateReportSettings(int adapterId)
		{
			Throw.IfNegative(adapterId, "adapterId");
			return adapterDefinitionProvider.GetReportSettings(adapterId);
		}

		public static Identity CreateIdentity(int adapterId, XElement element)
		{
			Throw.IfNegative(adapterId, "adapterId");
			Throw.IfNull(element, "element");
			return adapterDefinitionProvider.CreateIdentity(adapterId, element);
		}
	}
}
