/*
 * Carries login credentials for one planning instance and writes them as attributes of a
 * "credentials" element. A user credential supplies a login and a password kept as a SecureString,
 * while a token credential supplies a ticket. Instance code, effective date and version id come
 * from the instance info. ReadXml and WriteXml use the same attribute names, WriteXml writes only
 * non-empty values, and Dispose releases the stored password.
 */
using ElvaVio.Connection;
using ElvaVio.Common;
using System;
using System.Security;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    [XmlRoot("credentials")]
    public sealed class Credential : IXmlSerializable, IDisposable
    {
        private const string DefaultLocale = "en_US";
        private const string LoginAttributeName = "login";
        private const string PasswordAttributeName = "password";
        private const string LocaleAttributeName = "locale";
        private const string TicketAttributeName = "ticket";
        private SecureString securePassword;
        private bool disposed;

        public string Login { get; private set; }

        public SecureString SecurePassword
        {
            get => securePassword;
            // Disposes the previous SecureString before storing the new one, so replacing the
            // password releases the old copy.
            private set
            {
                securePassword?.Dispose();
                securePassword = value;
            }
        }

        public string Ticket { get; private set; }

        public InstanceInfo InstanceInfo { get; set; }

        /// <summary>
        /// Starts as en_US, but ReadXml sets it to null when the locale attribute is missing, and
        /// WriteXml then leaves it out.
        /// </summary>
        public string Locale { get; set; } = DefaultLocale;

        private Credential()
        {}

        /// <summary>
        /// Requires instance info with a non-empty instance code: null throws ArgumentNullException
        /// and an empty code throws ArgumentException. No login, password or ticket is set.
        /// </summary>
        public Credential(InstanceInfo instanceInfo)
        {
            if (instanceInfo == null)
            {
                throw new ArgumentNullException(nameof(instanceInfo));
            }

            if (string.IsNullOrEmpty(instanceInfo.InstanceCode))
            {
                throw new ArgumentException("Instance code can't be null or empty.");
            }

            InstanceInfo = instanceInfo;
        }

        public Credential(ICredential credential, InstanceInfo instanceInfo)
        {
            // Any other ICredential, or null, leaves Login, SecurePassword and Ticket unset.
            switch (credential)
            {
                case UserCredential userCredential:
                    Login = userCredential.UserName;
                    SecurePassword = userCredential.Password.ConvertToSecureString();
                    break;
                case TokenCredential tokenCredential:
                    Ticket = tokenCredential.Token;
                    break;
            }

            InstanceInfo = instanceInfo ?? throw new ArgumentNullException(nameof(instanceInfo));
        }
        
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // A null reader leaves the object unchanged.
            if (reader == null)
            {
                return;
            }

            // Moves to the element so the attributes below are read from it.
            reader.MoveToContent();

            Login = reader.GetAttribute(LoginAttributeName);
            var password = reader.GetAttribute(PasswordAttributeName);
            // A missing or empty password becomes null, which also disposes any earlier one
            // through the setter.
            SecurePassword = string.IsNullOrEmpty(password) ? null : password.ConvertToSecureString();
            Locale = reader.GetAttribute(LocaleAttributeName);
            Ticket = reader.GetAttribute(TicketAttributeName);

            var instanceCode = reader.GetAttribute("instanceCode");
            // Instance info is replaced only when instanceCode is present; otherwise the current
            // one stays.
            if (!string.IsNullOrEmpty(instanceCode))
            {
                InstanceInfo = new InstanceInfo(instanceCode)
                {
                    EffectiveDate = reader.GetAttribute("effectiveDate"),
                    ModelVersionId = reader.GetAttribute("versionId"),
                };
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                return;
            }
            
            if (!string.IsNullOrEmpty(Login))
            {
                writer.WriteAttributeString(LoginAttributeName, Login);
            }

            // The password is turned back into a plain string because an XML attribute holds text.
            var password = SecurePassword?.ConvertToUnsecureString();
            if (!string.IsNullOrEmpty(password))
            {
                writer.WriteAttributeString(PasswordAttributeName, password);
            }

            if (!string.IsNullOrEmpty(Locale))
            {
                writer.WriteAttributeString(LocaleAttributeName, Locale);
            }

            if (!string.IsNullOrEmpty(Ticket))
            {
                writer.WriteAttributeString(TicketAttributeName, Ticket);
            }

            // Without instance info, only login, password, locale and ticket are written.
            if (InstanceInfo == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(InstanceInfo.InstanceCode))
            {
                writer.WriteAttributeString("instanceCode", InstanceInfo.InstanceCode);
            }

            if (!string.IsNullOrEmpty(InstanceInfo.EffectiveDate))
            {
                writer.WriteAttributeString("effectiveDate", InstanceInfo.EffectiveDate);
            }

            if (!string.IsNullOrEmpty(InstanceInfo.ModelVersionId))
            {
                writer.WriteAttributeString("versionId", InstanceInfo.ModelVersionId);
            }
        }

        public void Dispose()
        {
            // Repeat calls do nothing. Afterwards SecurePassword is null, so WriteXml writes no
            // password.
            if (disposed)
            {
                return;
            }

            SecurePassword?.Dispose();
            securePassword = null;
            disposed = true;
        }
    }
}
