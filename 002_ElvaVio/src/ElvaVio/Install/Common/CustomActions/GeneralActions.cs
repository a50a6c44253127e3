/*
 * Sets installer properties from custom tables and from the clock. CreateUrlValues and
 * CreateRegistrationValues each read a table row by row and copy values into the session
 * properties named in those rows; URL values are kept only when they parse as absolute URIs.
 * SetDateTimeProperties stamps the current local and UTC time. Each method runs inside
 * TryCustomAction, so an exception yields Failure.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Microsoft.Deployment.WindowsInstaller;

namespace ElvaVio.Install.Common.CustomActions
{
    public static class GeneralActions
    {
        [CustomAction]
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Custom Action eats all exceptions.")]
        public static ActionResult CreateUrlValues(Session session)
        {
            if (session is null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            session.Log("Starting CreateUrlValues action..");
            
            return Utility.TryCustomAction(session, () =>
            {
                using (View view = session.Database.OpenView(@"select `Value`, `PropertyName` from `UrlValues`"))
                {
                    if (view == null)
                    {
                        session.Log("Unable to open view into UrlValues table.");
                        return ActionResult.Failure;
                    }

                    view.Execute();

                    for (Record record = view.Fetch(); record != null; record = view.Fetch())
                    {
                        if (Uri.TryCreate(session.Format(record.GetString(1)), UriKind.Absolute, out Uri uri))
                        {
                            session[record.GetString(2)] = uri.ToString();
                        }
                    }
                }

                return ActionResult.Success;
            });
        }

        /// <summary>
        /// The URL column is formatted and validated as in CreateUrlValues. The registry key value,
        /// however, is copied unformatted and is set on every row, even when the URL was rejected.
        /// </summary>
        [CustomAction]
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Custom Action eats all exceptions.")]
        public static ActionResult CreateRegistrationValues(Session session)
        {
            if (session is null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            session.Log("Starting CreateRegistrationValues action..");

            return Utility.TryCustomAction(session, () =>
            {
                using (View view = session.Database.OpenView(@"select `UrlValue`, `UrlPropertyName`, `RegistryKeyValue`, `RegistryKeyPropertyName` from `RegistrationValues`"))
                {
                    if (view == null)
                    {
                        session.Log("Unable to open view into RegistrationValues table.");
                        return ActionResult.Failure;
                    }

                    view.Execute();

                    for (Record record = view.Fetch(); record != null; record = view.Fetch())
                    {
                        if (Uri.TryCreate(session.Format(record.GetString(1)), UriKind.Absolute, out Uri uri))
                        {
                            session[record.GetString(2)] = uri.ToString();
                        }

                        session[record.GetString(4)] = record.GetString(3);
                    }
                }

                return ActionResult.Success;
            });
        }

        [CustomAction]
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Custom Action eats all exceptions.")]
        public static ActionResult SetDateTimeProperties(Session session)
        {
            if (session is null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            session.Log("Starting SetDateTimeProperties action...");

            return Utility.TryCustomAction(session, () =>
            {
                // Format s gives yyyy-MM-ddTHH:mm:ss with no time zone marker. CurrentDateTime
                // holds local time and CurrentDateTimeUtc holds UTC, each read by its own separate
                // clock call.
                session["CurrentDateTime"] = DateTime.Now.ToString("s", System.Globalization.CultureInfo.InvariantCulture);
                session["CurrentDateTimeUtc"] = DateTime.UtcNow.ToString("s", System.Globalization.CultureInfo.InvariantCulture);

                return ActionResult.Success;
            });
        }
    }
}
