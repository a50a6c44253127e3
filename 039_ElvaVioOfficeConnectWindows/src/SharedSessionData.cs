/*
 * Keeps a few flags and the active task pane type in a named memory-mapped region sized to the
 * SharedInfo struct, and relays change notifications as .NET events. Each property reads or writes
 * one SharedInfo field through ReadValue and WriteValue, which find the field by its name in the
 * struct's marshalled layout. Setting ActiveTaskPane, and each Notify method, go through
 * RaiseInternalNotification, which raises InternalNotification and then the matching typed event.
 * One lazily built instance serves the process.
 */
namespace ElvaVio.OfficeConnect.Windows
{
    using System;
    using System.Globalization;
    using System.IO.MemoryMappedFiles;
    using System.Runtime.InteropServices;
    using OfficeConnect.Common;

    /// <summary>
    /// Data shared between instances of OfficeConnect applications (Copilot and Planning)
    /// </summary>
    public sealed class SharedSessionData : IDisposable
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance only once, even when several
        /// threads read Instance at the same time; the constructor runs on first access.
        /// </summary>
        private static readonly Lazy<SharedSessionData> instance = new Lazy<SharedSessionData>(() => new SharedSessionData());

        private const string MapName = "fcbef46a-094e-4270-9bb2-02fd1cc12d65 ";

        private readonly MemoryMappedFile mapped;

        private readonly int dataSize;

        private bool disposed;

        private SharedSessionData()
        {
            // The view size equals the marshalled size of SharedInfo, so every field offset taken
            // from Marshal.OffsetOf falls inside each accessor view.
            this.dataSize = Marshal.SizeOf(typeof(SharedInfo));

            int processId = System.Diagnostics.Process.GetCurrentProcess().Id;
            // The map name is MapName followed by this process's id in invariant digits, so only
            // code that builds the same name with this id reaches the same memory; CreateOrOpen
            // reuses an existing map of that name instead of failing.
            this.mapped = MemoryMappedFile.CreateOrOpen(MapName + processId.ToString(CultureInfo.InvariantCulture), this.dataSize);

            // Going through the setter writes TaskPaneType.None and already raises
            // InternalNotification and ActiveTaskPaneChanged during construction; this works
            // because the event fields were given their empty handlers before the constructor body
            // runs.
            this.ActiveTaskPane = TaskPaneType.None;
        }

        /// <summary>
        /// Gets an instance of the shared session data.
        /// </summary>
        public static SharedSessionData Instance
        {
            get { return instance.Value; }
        }

        /// <summary>
        /// Gets or sets the value of currently active task pane.
        /// </summary>
        public TaskPaneType ActiveTaskPane
        {
            get
            {
                return this.ReadValue<TaskPaneType>("TaskPaneType");
            }

            set
            {
                // The value is written before the notification, so handlers that read
                // ActiveTaskPane see the new pane.
                this.WriteValue("TaskPaneType", value);

                this.NotifyActiveTaskPaneChanged();
            }
        }

        public bool IsReportingLoaded
        {
            get
            {
                return this.ReadValue<bool>("IsReportingLoaded");
            }

            set
            {
                this.WriteValue("IsReportingLoaded", value);
            }
        }

        public bool IsPlanningLoaded
        {
            get
            {
                return this.ReadValue<bool>("IsPlanningLoaded");
            }

            set
            {
                if (this.disposed)
                {
                    // The mapped memory is no longer available after disposal.
                    return;
                }

                this.WriteValue("IsPlanningLoaded", value);
            }
        }

        public bool SuppressReportingFileOpenErrors
        {
            get
            {
                return this.ReadValue<bool>("SuppressReportingFileOpenErrors");
            }

            set
            {
                if (this.disposed)
                {
                    // The mapped memory is no longer available after disposal.
                    return;
                }

                this.WriteValue("SuppressReportingFileOpenErrors", value);
            }
        }

        /// <summary>
        /// Each event starts with an empty handler that outside code can't remove, so it is never
        /// null and can be invoked without a null check when no one has subscribed.
        /// </summary>
        public event EventHandler<InternalNotificationEventArgs> InternalNotification = delegate { };

        public event EventHandler SheetTypeChanged = delegate { };

        public event EventHandler ActiveTaskPaneChanged = delegate { };

        public event EventHandler LoggedIn = delegate { };

        public event EventHandler LoggedOut = delegate { };

        public void NotifySheetTypeChanged()
        {
            this.RaiseInternalNotification(NotificationType.SheetTypeChanged);
        }

        public void NotifyLogin()
        {
            this.RaiseInternalNotification(NotificationType.LoggedIn);
        }

        public void NotifyLogout()
        {
            this.RaiseInternalNotification(NotificationType.LoggedOut);
        }

        /// <summary>
        /// Raise a specific notification event based on the notification type.
        /// </summary>
        /// <param name="notificationType">Type of notification.</param>
        public void RaiseNotificationEvent(NotificationType notificationType)
        {
            // Types without a case here raise nothing; called directly, this raises only the typed
            // event and not InternalNotification.
            switch (notificationType)
            {
                case NotificationType.SheetTypeChanged:
                    this.SheetTypeChanged(this, EventArgs.Empty);
                    break;
                case NotificationType.ActiveTaskPaneChanged:
                    this.ActiveTaskPaneChanged(this, EventArgs.Empty);
                    break;
                case NotificationType.LoggedIn:
                    this.LoggedIn(this, EventArgs.Empty);
                    break;
                case NotificationType.LoggedOut:
                    this.LoggedOut(this, EventArgs.Empty);
                    break;
            }
        }

        public void Dispose()
        {
            // Repeated calls return early, so disposing twice is harmless; Instance still returns
            // this same object afterwards.
            if (this.disposed)
            {
                return;
            }

            if (this.mapped != null)
            {
                this.mapped.Dispose();
            }

            this.disposed = true;
        }

        private void NotifyActiveTaskPaneChanged()
        {
            this.RaiseInternalNotification(NotificationType.ActiveTaskPaneChanged);
        }

        private void RaiseInternalNotification(NotificationType type)
        {
            this.InternalNotification(this, new InternalNotificationEventArgs(type));
            this.RaiseNotificationEvent(type);
        }

        private T ReadValue<T>(string fieldName)
            where T : struct
        {
            // A new view over the whole struct is created and disposed on every read, so no
            // accessor is held between calls.
            using (var accessor = this.mapped.CreateViewAccessor(0, this.dataSize))
            {
                T result;
                // The field name must match a SharedInfo field exactly, since Marshal.OffsetOf
                // throws ArgumentException for an unknown name; T is expected to be that field's
                // type.
                accessor.Read(Marshal.OffsetOf(typeof(SharedInfo), fieldName).ToInt64(), out result);
                return result;
            }
        }

        private void WriteValue<T>(string fieldName, T value)
            where T : struct
        {
            using (var accessor = this.mapped.CreateViewAccessor(0, this.dataSize))
            {
                accessor.Write(Marshal.OffsetOf(typeof(SharedInfo), fieldName).ToInt64(), ref value);
            }
        }

        /// <summary>
        /// Only this struct's layout is used: its marshalled size sets the size of the map, and its
        /// field names are the keys that ReadValue and WriteValue look up.
        /// </summary>
        private struct SharedInfo
        {
            public bool IsReportingLoaded;

            public bool IsPlanningLoaded;

            public bool SuppressReportingFileOpenErrors;

            public TaskPaneType TaskPaneType;
        }
    }
}
