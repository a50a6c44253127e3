/*
 * Carries the data adapter id that FromXml uses to resolve nested identities.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	public class ElementDeserializationContext
	{
		public int DataAdapterId
		{
			get;
		}

		public ElementDeserializationContext(int adapterId)
		{
			DataAdapterId = adapterId;
		}
	}
}
