using ElvaVio.Common.Office.Word;
using ElvaVio.Common.Windows;
using ElvaVio.OfficeConnect.Reporting.Clients;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word.Extensions;
using Briterel.Crossfire.VSTOCommon.Interfaces;
using System;
using System.Runtime.InteropServices;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// Monitors document close events across multiple open instances.
    /// </summary>
    /// <remarks>
    /// In BeforeClose, the document that is closing is recorded and its Shutdown event is monitored,
    /// which raises the notification that the document has been closed.
    /// </remarks>
    internal sealed class DocumentClosedMonitor : IDisposable
    {
        private readonly Application application;
        private readonly object objectLock;
        private readonly Lazy<ApplicationWindow> applicationWindow;

        private DocumentInfo documentBeingClosed;
        private int eventSubscriptionCount = 0;
        private bool disposed; // To detect redundant calls

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentClosedMonitor"/> class.
        /// </summary>
        /// <param name="application">Instance of the application.</param>
        public DocumentClosedMonitor(Application application)
        {
            this.objectLock = new object();
            this.application = application ?? throw new ArgumentNullException(nameof(application));

            // The window hook is created only on first use, and Dispose releases it only if it was
            // created.
            this.applicationWindow = new Lazy<ApplicationWindow>(() => new ApplicationWindow((IntPtr)application.GetWindowHandle()));
        }

        /// <summary>
        /// Occurs after a document has been closed.
        /// </summary>
        private event EventHandler<DocumentAfterCloseEventArgs> DocumentAfterCloseInternal;

        /// <summary>
        /// Occurs after a document has been closed. Word's closing and the application window are
        /// watched only while this event has handlers.
        /// </summary>
        public event EventHandler<DocumentAfterCloseEventArgs> DocumentAfterClose
        {
            add
            {
                lock (this.objectLock)
                {
                    if (this.eventSubscriptionCount++ == 0)
                    {
                        ((ApplicationEvents4_Event)this.application).DocumentBeforeClose += this.OnDocumentBeforeClose;
                        this.applicationWindow.Value.Closed += this.ApplicationWindowClosed;
                    }

                    this.DocumentAfterCloseInternal += value;
                }
            }

            remove
            {
                lock (this.objectLock)
                {
                    this.DocumentAfterCloseInternal -= value;
                    if (--this.eventSubscriptionCount == 0)
                    {
                        ((ApplicationEvents4_Event)this.application).DocumentBeforeClose -= this.OnDocumentBeforeClose;
                        this.applicationWindow.Value.Closed -= this.ApplicationWindowClosed;
                        this.StopMonitoringDocument();
                    }
                }
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing && this.applicationWindow.IsValueCreated)
            {
                this.applicationWindow.Value.Dispose();
            }

            this.disposed = true;
        }

        /// <summary>
        /// Word can cancel a close, so monitoring starts only when the close has not already been
        /// cancelled.
        /// </summary>
        private void OnDocumentBeforeClose(Document document, ref bool Cancel)
        {
            if (!Cancel)
            {
                // Only one closing document is tracked at a time; any earlier pending one is
                // unsubscribed first so its Shutdown cannot fire with the new identity.
                this.StopMonitoringDocument();

                // The identity is captured now, while the document still exists, because it is
                // needed after shutdown.
                this.documentBeingClosed = new DocumentInfo(document.GetVstoObject(Globals.Factory), document.GetDocumentContainerIdentity());

                this.StartMointoringDocument();
            }
        }

        private void DocumentShutdown(object sender, EventArgs e)
        {
            // The event carries the identity recorded in BeforeClose, then tracking is cleared so
            // a second Shutdown cannot raise it again.
            this.DocumentAfterCloseInternal?.Invoke(this, new DocumentAfterCloseEventArgs(this.documentBeingClosed.Id));
            this.StopMonitoringDocument();
        }

        private void ApplicationWindowClosed(object sender, EventArgs e)
        {
            this.StopMonitoringDocument();
        }

        private void StartMointoringDocument()
        {
            this.documentBeingClosed.Document.Shutdown += this.DocumentShutdown;
        }

        /// <summary>
        /// Safe to call repeatedly; with nothing tracked it returns without touching any event.
        /// </summary>
        private void StopMonitoringDocument()
        {
            if (this.documentBeingClosed == null)
            {
                return;
            }

            this.documentBeingClosed.Document.Shutdown -= this.DocumentShutdown;
            this.documentBeingClosed = null;
        }

        /// <summary>
        /// Creates the application window.
        /// </summary>
        /// <returns>Application Window</returns>
        private ApplicationWindow CreateApplicationWindow()
        {
            return new ApplicationWindow((IntPtr)application.GetWindowHandle());
        }

        /// <summary>
        /// Document information class.
        /// </summary>
        private class DocumentInfo
        {
            public DocumentInfo(Microsoft.Office.Tools.Word.Document document, DocumentContainerIdentity id)
            {
                this.Document = document;
                this.Id = id;
            }

            /// <summary>
            /// Gets the document.
            /// </summary>
            /// <value>Document</value>
            public Microsoft.Office.Tools.Word.Document Document { get; }

            /// <summary>
            /// Gets document container ID.
            /// </summary>
            /// <value>Document container ID.</value>
            public DocumentContainerIdentity Id { get; }
        }

        /// <summary>
        /// Application window information class.
        /// </summary>
        private class ApplicationWindow : IDisposable
        {
            private static readonly IntPtr subClassId = new IntPtr(100);
            private readonly NativeWindowEx nativeWindow;
            private const int WM_CLOSE = 0x0010;
            private bool disposed;

            /// <summary>
            /// Occurs when the application window receives a close message.
            /// </summary>
            public event EventHandler Closed;

            public ApplicationWindow(IntPtr hwnd)
            {
                nativeWindow = new NativeWindowEx(ApplicationWindow.subClassId, hwnd, SubClassProc);
            }

            /// <summary>
            /// On WM_CLOSE, listeners are told first, the subclass is removed, and the message is
            /// posted again so the window receives it without this hook.
            /// </summary>
            private Int32 SubClassProc(IntPtr hWnd, IntPtr Msg, IntPtr wParam, IntPtr lParam, IntPtr uIdSubclass, IntPtr dwRefData)
            {
                if (Msg.ToInt32() == WM_CLOSE)
                {
                    this.Closed?.Invoke(this, EventArgs.Empty);
                    nativeWindow.Dispose();
                    NativeMethods.PostMessage(hWnd, Convert.ToUInt32(Msg.ToInt32()), wParam, lParam);
                }
                // Every message, including WM_CLOSE, returns 0 here; the close itself happens
                // through the reposted message.
                return 0;
            }

            /// <summary>
            /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
            /// </summary>
            public void Dispose()
            {
                this.Dispose(true);
            }

            private void Dispose(bool disposing)
            {
                if (this.disposed)
                {
                    return;
                }

                if (disposing)
                {
                    nativeWindow.Dispose();
                }

                this.disposed = true;
            }
        }
    }
}
