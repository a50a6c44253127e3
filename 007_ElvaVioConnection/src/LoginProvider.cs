/*
 * Base for login providers: derived classes set the capability flags, credential factory and
 * current connection, which default to false or null here. Callers hand a connection in through
 * SetConnectionInfo, which rejects null, and filter candidate connections through
 * GetSupportedConnections, which asks the overridable IsConnectionSupported about each one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElvaVio.Connection
{
    public abstract class LoginProvider
    {
        public bool AreMultipleConnectionsSupported { get; protected set; }

        public virtual bool CanLogIn { get; protected set; }

        public ConnectionInfo? ConnectionInfo { get; protected set; }

        public bool AllowsConnectionSelection { get; protected set; }

        public CredentialFactory? CredentialFactory { get; protected set; }

        public bool HasConnectionPropertyMetadata { get; protected set; }

        public bool ShowAddNewConnectionButton { get; protected set; }

        public abstract string Id { get; }

        public abstract LoginDisplay LoginDisplay { get; }

        public virtual IEnumerable<ConnectionPropertyMetadata> GetConnectionPropertyMetadata()
        {
            return Enumerable.Empty<ConnectionPropertyMetadata>();
        }

        public virtual IEnumerable<ConnectionPropertyMetadata> GetConnectionPropertyMetadata( ConnectionInfo connectionInfo )
        {
            return Enumerable.Empty<ConnectionPropertyMetadata>();
        }

        public virtual void ResetLogin()
        {
        }

        public virtual Task SetConnectionInfo( ConnectionInfo connectionInfo )
        {
            ConnectionInfo = connectionInfo ?? throw new ArgumentNullException( nameof( connectionInfo ) );

            return Task.CompletedTask;
        }

        /// <summary>
        /// By default any non-null connection is supported; overrides can narrow this.
        /// </summary>
        public virtual bool IsConnectionSupported( ConnectionInfo? connection )
        {
            return connection != null;
        }

        public virtual IEnumerable<ConnectionInfo>? GetSupportedConnections( IEnumerable<ConnectionInfo>? connections )
        {
            if( connections == null )
                return null;

            // The default filter drops null entries before OrderBy reads Name; the result is lazy,
            // so the filter runs only on enumeration and again on each later enumeration.
            return connections.Where( IsConnectionSupported ).OrderBy( c => c.Name );
        }
    }
}
