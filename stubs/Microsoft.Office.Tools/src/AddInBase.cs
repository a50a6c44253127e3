// Stand-in for the AddInBase of the Visual Studio Tools for Office runtime (Microsoft.Office.Tools).
// The runtime and its Office host cannot run here; this stand-in does what the runtime does for an
// add-in and creates no UI: the host hands it the application object, starts it (Initialize, then
// FinishInitialization, which raises Startup), asks it for its ribbon object, and shuts it down
// (OnShutdown, which raises Shutdown).
using System;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// The base class of an Office add-in.
    /// </summary>
    public abstract class AddInBase
    {
        private bool started;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddInBase"/> class.
        /// </summary>
        /// <param name="hostApplication">The application object of the host program.</param>
        protected AddInBase(object hostApplication)
        {
            this.HostApplication = hostApplication ?? throw new ArgumentNullException(nameof(hostApplication));
        }

        /// <summary>
        /// Occurs when the add-in has been loaded.
        /// </summary>
        public event EventHandler Startup;

        /// <summary>
        /// Occurs when the add-in is about to be unloaded.
        /// </summary>
        public event EventHandler Shutdown;

        /// <summary>
        /// Gets the application object of the host program.
        /// </summary>
        protected object HostApplication { get; }

        /// <summary>
        /// Loads the add-in, as the host does when it starts: <see cref="Initialize"/>, then
        /// <see cref="FinishInitialization"/>.
        /// </summary>
        public void Start()
        {
            if (this.started)
            {
                throw new InvalidOperationException("The add-in has already been started.");
            }

            this.started = true;
            this.Initialize();
            this.FinishInitialization();
        }

        /// <summary>
        /// Gets the object that supplies the add-in's custom UI, as the host asks for it after the
        /// start.
        /// </summary>
        /// <returns>The ribbon object, or <c>null</c> when the add-in has no custom UI.</returns>
        public IRibbonExtensibility GetRibbonExtensibility()
        {
            return this.CreateRibbonExtensibilityObject();
        }

        /// <summary>
        /// Unloads the add-in, as the host does when it closes.
        /// </summary>
        public void Stop()
        {
            if (!this.started)
            {
                return;
            }

            this.started = false;
            this.OnShutdown();
        }

        /// <summary>
        /// Sets up the add-in's host objects.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Completes the start; raises <see cref="Startup"/>.
        /// </summary>
        protected virtual void FinishInitialization()
        {
            this.OnStartup();
        }

        /// <summary>
        /// Raises <see cref="Startup"/>.
        /// </summary>
        protected virtual void OnStartup()
        {
            this.Startup?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises <see cref="Shutdown"/>.
        /// </summary>
        protected virtual void OnShutdown()
        {
            this.Shutdown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Creates the object that supplies the add-in's custom UI.
        /// </summary>
        /// <returns>The ribbon object, or <c>null</c> for none.</returns>
        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }
    }
}
