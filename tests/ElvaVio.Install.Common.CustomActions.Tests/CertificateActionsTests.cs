/*
 * Runs the certificate install, uninstall and remove custom actions against sessions opened on
 * table files. Each test checks the current user's personal store for example.cer by its
 * thumbprint. xUnit builds a new instance for each test, and both the constructor and Dispose
 * remove any copy, so each test starts and ends without it. WithStore opens the store read-write
 * around a single lookup or change. The bad-row theory calls each action by its method name and
 * checks that it fails, logs why, and leaves the store as it found it.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace ElvaVio.Install.Common.CustomActions.Tests
{
    /// <summary>
    /// Runs the certificate actions against the current user's personal store and leaves the
    /// example certificate out of it afterwards.
    /// </summary>
    public sealed class CertificateActionsTests : IDisposable
    {
        /// <summary>
        /// The certificate object is the one Add puts in the store, and its thumbprint is the key
        /// for every lookup and removal.
        /// </summary>
        private readonly X509Certificate2 certificate = new X509Certificate2(TableSession.TablePath("example.cer"));

        /// <summary>
        /// Removing at construction clears a copy left behind by an earlier run that stopped before
        /// Dispose.
        /// </summary>
        public CertificateActionsTests() => this.Remove();

        public void Dispose() => this.Remove();

        [Fact]
        public void InstallCertificates_AddsTheCertificateOnce()
        {
            Session session = TableSession.Open("certificates.tables");

            Assert.Equal(ActionResult.Success, CertificateActions.InstallCertificates(session));
            Assert.True(this.IsInstalled());
            // The second install must still succeed; the log line shows it saw the existing copy
            // rather than adding another.
            Assert.Equal(ActionResult.Success, CertificateActions.InstallCertificates(session));
            Assert.Contains("Certificate 'ExampleCertificate.cer' is already installed.", session.LogMessages);
        }

        [Fact]
        public void UninstallCertificates_RemovesTheEmbeddedCertificate()
        {
            // Adds the certificate directly so the uninstall action has something to remove.
            this.Add();

            Assert.Equal(ActionResult.Success, CertificateActions.UninstallCertificates(TableSession.Open("certificates.tables")));
            Assert.False(this.IsInstalled());
        }

        [Fact]
        public void RemoveCertificates_RemovesByThumbprint()
        {
            this.Add();

            Assert.Equal(ActionResult.Success, CertificateActions.RemoveCertificates(TableSession.Open("certificates.tables")));
            Assert.False(this.IsInstalled());
        }

        [Theory]
        [InlineData(nameof(CertificateActions.InstallCertificates), false, "Invalid StoreLocation value for certificate Lowercase.cer.")]
        [InlineData(nameof(CertificateActions.UninstallCertificates), true, "Invalid StoreLocation value for certificate Lowercase.cer.")]
        [InlineData(nameof(CertificateActions.RemoveCertificates), true, "Invalid StoreName value for certificate Personal.cer.")]
        public void BadRow_FailsTheActionAndLeavesTheStoreAlone(string action, bool installedBefore, string message)
        {
            // Uninstall and remove start with the certificate present, so the final check can show
            // a failing action did not take it out. Install starts without it, so the check shows
            // nothing was added.
            if (installedBefore)
            {
                this.Add();
            }

            Session session = TableSession.Open("certificates-bad.tables");
            // Binds to the public static method with this name; CreateDelegate throws if no method
            // with the Session to ActionResult signature exists.
            Func<Session, ActionResult> run = (Func<Session, ActionResult>)Delegate.CreateDelegate(typeof(Func<Session, ActionResult>), typeof(CertificateActions), action);

            Assert.Equal(ActionResult.Failure, run(session));
            Assert.Contains(message, session.LogMessages);
            // The store must look the same as before the action ran: present for the uninstall and
            // remove cases, absent for install.
            Assert.Equal(installedBefore, this.IsInstalled());
        }

        /// <summary>
        /// Passing false to Find counts copies even if they fail chain validation.
        /// </summary>
        private bool IsInstalled() => this.WithStore(store => store.Certificates.Find(X509FindType.FindByThumbprint, this.certificate.Thumbprint, false).Count > 0);

        /// <summary>
        /// Returns true only because WithStore needs a result type.
        /// </summary>
        private void Add() => this.WithStore(store => { store.Add(this.certificate); return true; });

        private void Remove() => this.WithStore(store => { store.RemoveRange(store.Certificates.Find(X509FindType.FindByThumbprint, this.certificate.Thumbprint, false)); return true; });

        /// <summary>
        /// The store is opened for each call, and the finally block closes it even when the
        /// callback throws.
        /// </summary>
        private T WithStore<T>(Func<X509Store, T> use)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadWrite);
                return use(store);
            }
            finally
            {
                store.Close();
            }
        }
    }
}
