/*
 * Identifies an effective-date property value by one id, which is the dynamic date id or, when
 * that is empty, the date itself; equality, hashing and XML all use only this id.
 */
namespace ElvaVio.Reporting.DataAdapter.AP
{
	using System;
	using System.Globalization;
	using System.Xml.Linq;

	using ElvaVio.Common;
	using Throw = ElvaVio.Common.Throw;

	public class InstanceEffectiveDateValueIdentity : InstancePropertyValueIdentity
	{
		public string Id { get; }

		public string Date { get; }

		public override string UnknownValueLabel
		{
			get
			{
				// An id that parses as a date is shown as yyyy-MM-dd; any other id is shown
				// unchanged.
				return DateTime.TryParse(Id, out DateTime date)
					? date.ToString("yyyy-MM-dd", CultureInfo.CurrentCulture)
					: Id;
			}
		}

		public InstanceEffectiveDateValueIdentity(string dynamicDateId, string date)
			: base(PlanningInstancePropertyIdentity.EffectiveDateIdentity)
		{
			Id = string.IsNullOrEmpty(dynamicDateId) ? date : dynamicDateId;
			Date = date;
		}

		public override bool Equals(Identity other)
		{
			return other is InstanceEffectiveDateValueIdentity target
				&& string.Equals(Id, target.Id, StringComparison.Ordinal);
		}

		public override XElement ToXml()
		{
			return new XElement(
				"propertyValue",
				new XAttribute("id", Id),
				PropertyIdentity.ToXml());
		}

		internal static InstanceEffectiveDateValueIdentity FromXml(XElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			element.AssertName("propertyValue");
			string id = element.GetAttributeValue("id");
			// When read back from XML, Date is set only if the id parses as a date, so a dynamic
			// id comes back with a null Date.
			string date = DateTime.TryParse(id, out _) ? id : null;

			Identity propertyTypeId = PlanningInstancePropertyIdentity.FromXml(element.GetElement("propertyType"));
			return new InstanceEffectiveDateValueIdentity(id, date) { PropertyIdentity = propertyTypeId };
		}

		protected override int GetHashCodeInternal()
		{
			return Id.GetHashCode(StringComparison.Ordinal);
		}
	}
}
