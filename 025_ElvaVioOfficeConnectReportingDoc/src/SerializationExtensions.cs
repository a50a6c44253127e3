/*
 * Turns an identity XML element into an EntityIdentity. The two calendar element names are parsed
 * by their own identity types, and any other element goes to AdapterObjectCreator for the
 * context's data adapter.
 */
using System;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    internal static class SerializationExtensions
    {
        public static EntityIdentity ToEntityIdentity(this XElement element, ElementDeserializationContext context)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            try
            {
                switch (element.Name.LocalName)
                {
                    case "relativeCalendarElement":
                        return RelativeCalendarElementIdentity.FromXml(element, context);

                    case "datePartElement":
                        return DatePartCalendarElementIdentity.FromXml(element, context);
                }

                // The as cast yields null instead of throwing if the created identity is not an
                // EntityIdentity.
                return AdapterObjectCreator.CreateIdentity(context.DataAdapterId, element) as EntityIdentity;
            }
            catch (IdentityCreationException ice)
            {
                // Identity creation failures surface as a report definition format error that
                // wraps the original exception.
                throw new ReportDefinitionFormatException(ice);
            }
        }

    }
}
