/*
 * Installs certificates into Windows certificate stores and removes them again, driven by rows in
 * the installer database. GetCertificates reads either the CustomCertificate table, extracting
 * each certificate binary to a file and loading it, or the RemoveCertificate table, which supplies
 * only thumbprints. The public custom actions walk that list, open each item's store read-write,
 * and add or delete entries that match by thumbprint. Every action runs inside
 * Utility.TryCustomAction, so an exception that is not handled here ends as a logged Failure.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ElvaVio.Install.Common.CustomActions
{
    public static class CertificateActions
    {
        /// <summary>
        /// Reads the CustomCertificate rows, then for each one adds the certificate to its store
        /// unless a certificate with the same thumbprint is already there. The first
        /// SecurityException or CryptographicException returns Failure and stops the loop, so later
        /// certificates are not processed and earlier ones stay installed. Other exceptions,
        /// including the one raised when GetCertificates returns null and the foreach reads it,
        /// reach TryCustomAction and also give Failure.
        /// </summary>
        [CustomAction]
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Custom Action eats all exceptions.")]
        public static ActionResult InstallCertificates(Session session)
        {
            // A null session throws here, before TryCustomAction wraps anything, so this case is
            // not turned into a Failure result.
            if (session is null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            session.Log("Starting {0} action...", nameof(InstallCertificates));
            
            return Utility.TryCustomAction(session, () =>
            {
                List<CertificateItem> certificates = GetCertificates(session);

                foreach (CertificateItem certificate in certificates)
                {
                    X509Store store = new X509Store(certificate.StoreName, certificate.StoreLocation);

                    try
                    {
                        store.Open(OpenFlags.ReadWrite);
                        // validOnly false also matches expired or untrusted certificates, so one
                        // that is already in the store counts as present and is not added a second
                        // time.
                        var foundCertificates = store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Certificate.Thumbprint, validOnly: false);

                        if (foundCertificates.Count > 0)
                        {
                            session.Log("Certificate '{0}' is already installed.", certificate.Id);
                        }
                        else
                        {
                            store.Add(certificate.Certificate);
                            session.Log("Certificate '{0}' was installed successfully.", certificate.Id);
                        }
                    }
                    catch (SecurityException ex)
                    {
                        session.Log("An exception occurred while installing certificate '{0}'. Exception details: {1}", certificate.Id, ex.ToString());
                        return ActionResult.Failure;
                    }
                    catch (CryptographicException ex)
                    {
                        session.Log("An exception occurred while installing certificate '{0}'. Exception details: {1}", certificate.Id, ex.ToString());
                        return ActionResult.Failure;
                    }
                    finally
                    {
                        store?.Close();
                    }
                }

                return ActionResult.Success;
            });
        }

        /// <summary>
        /// Removes the certificates listed in CustomCertificate, the same table InstallCertificates
        /// adds from. Each binary is therefore extracted and loaded again only to get its
        /// thumbprint, and the first store error ends the action with Failure.
        /// </summary>
        [CustomAction]
        public static ActionResult UninstallCertificates(Session session)
        {
            if (session is null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            session.Log("Starting {0} action...", nameof(UninstallCertificates));

            return Utility.TryCustomAction(session, () => RemoveCertificates(session, false, true));
        }

        /// <summary>
        /// Removes the certificates listed by thumbprint in RemoveCertificate. Store errors are
        /// only logged and the loop goes on, so this returns Success unless an exception escapes to
        /// TryCustomAction.
        /// </summary>
        [CustomAction]
        public static ActionResult RemoveCertificates(Session session)
        {
            if (session is null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            session.Log("Starting {0} action...", nameof(RemoveCertificates));
            
            return Utility.TryCustomAction(session, () => RemoveCertificates(session, true, false));
        }

        /// <summary>
        /// isRemoveMode picks the source table that GetCertificates reads. failOnError decides
        /// whether a SecurityException or CryptographicException stops the loop with Failure or is
        /// only logged.
        /// </summary>
        private static ActionResult RemoveCertificates(Session session, bool isRemoveMode, bool failOnError)
        {
            List<CertificateItem> certificates = GetCertificates(session, isRemoveMode);

            foreach (CertificateItem certificate in certificates)
            {
                X509Store store = new X509Store(certificate.StoreName, certificate.StoreLocation);

                try
                {
                    store.Open(OpenFlags.ReadWrite);
                    // In CustomCertificate mode the thumbprint comes from the loaded certificate.
                    // In RemoveCertificate mode Certificate is null, so the stored Thumbprint
                    // string is used. Every match is removed in one call, including duplicate
                    // copies, and finding no match is not an error.
                    var certificatesToRemove = store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Certificate?.Thumbprint ?? certificate.Thumbprint, validOnly: false);

                    if (certificatesToRemove.Count > 0)
                    {
                        store.RemoveRange(certificatesToRemove);
                        session.Log("Removed certificate '{0}'.", certificate.Id);
                    }
                }
                catch (SecurityException ex)
                {
                    session.Log("An exception occurred while removing certificate '{0}'. Exception details: {1}", certificate.Id, ex.ToString());
                    if (failOnError)
                    {
                        return ActionResult.Failure;
                    }
                }
                catch (CryptographicException ex)
                {
                    session.Log("An exception occurred while removing certificate '{0}'. Exception details: {1}", certificate.Id, ex.ToString());
                    if (failOnError)
                    {
                        return ActionResult.Failure;
                    }
                }
                finally
                {
                    store?.Close();
                }
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Builds one CertificateItem per row of the chosen table. If any row has a StoreLocation
        /// or StoreName that Enum.TryParse rejects, or a binary that can't be extracted, the whole
        /// method returns null instead of a partial list. An empty table yields an empty list, and
        /// the callers then do nothing and report Success.
        /// </summary>
        private static List<CertificateItem> GetCertificates(Session session, bool removeTask = false)
        {
            string query = removeTask
                ? "select `Id`, `StoreLocation`, `StoreName`, `Thumbprint` from `RemoveCertificate`"
                : "select `Id`, `StoreLocation`, `StoreName`, `BinaryKey` from `CustomCertificate`";

            using (View view = session.Database.OpenView(query))
            {
                if (view == null)
                {
                    session.Log("Unable to open view into the certificate table.");
                    return null;
                }

                List<CertificateItem> certificates = new List<CertificateItem>();
                view.Execute();

                for (Record record = view.Fetch(); record != null; record = view.Fetch())
                {
                    CertificateItem certificate = new CertificateItem();

                    certificate.Id = record.GetString(1);
                    if (removeTask)
                    {
                        certificate.Thumbprint = record.GetString(4);
                    }
                    
                    // This Enum.TryParse overload is case-sensitive and also accepts numeric
                    // strings, so "CurrentUser" and "1" both parse to CurrentUser, while
                    // "currentuser" is rejected.
                    if (!Enum.TryParse(record.GetString(2), out StoreLocation storeLocation))
                    {
                        session.Log("Invalid StoreLocation value for certificate {0}.", certificate.Id);
                        return null;
                    }

                    certificate.StoreLocation = storeLocation;

                    if (!Enum.TryParse(record.GetString(3), out StoreName storeName))
                    {
                        session.Log("Invalid StoreName value for certificate {0}.", certificate.Id);
                        return null;
                    }

                    certificate.StoreName = storeName;

                    if (!removeTask)
                    {
                        // The binary named in column 4 is written to a file named after the row Id
                        // in the folder of this assembly, and the certificate is then loaded from
                        // that same path.
                        if (!Utility.ExtractBinary(session.Database, record.GetString(4), Path.Combine(Utility.InstallationPath, certificate.Id)))
                        {
                            session.Log("Unable to retrieve certificate file from the database for {0}.", certificate.Id);
                            return null;
                        }

                        certificate.Certificate = new X509Certificate2(Path.Combine(Utility.InstallationPath, certificate.Id));
                    }

                    certificates.Add(certificate);
                }

                return certificates;
            }
        }

        /// <summary>
        /// Holds one table row. Thumbprint is filled only for RemoveCertificate rows and
        /// Certificate only for CustomCertificate rows, so each item carries exactly one way to
        /// match a store entry.
        /// </summary>
        private class CertificateItem
        {
            public string Id { get; set; }

            public StoreName StoreName { get; set; }

            public StoreLocation StoreLocation { get; set; }

            public string Thumbprint { get; set; }

            public X509Certificate2 Certificate { get; set; }
        }
    }
}
