namespace ElvaVio.OfficeConnect.Windows
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM event interface of the browser control, dispatched by DispId. The GUID and each DispId
    /// must match the control's event source, or events will not arrive.
    /// </summary>
    internal static class UnsafeNativeMethods
    {
        /// <summary>
        /// Events are delivered through IDispatch, so the method order here does not matter, but
        /// every DispId does.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        [TypeLibType(TypeLibTypeFlags.FHidden)]
        [Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D")]
        public interface DWebBrowserEvents2
        {
            // Statusbar text changed.
            [DispId(102)]
            void StatusTextChange([In] [MarshalAs(UnmanagedType.BStr)] string text);

            // Fired when download progress is updated.
            [DispId(108)]
            void ProgressChange([In] int progress, [In] int progressMax);

            /// <summary>
            /// Command state changed. The command argument says which navigation command was
            /// enabled or disabled.
            /// </summary>
            [DispId(105)]
            void CommandStateChange([In] long command, [In] bool enable);

            // Download of a page started.

            [DispId(106)]
            void DownloadBegin();

            // Download of page complete.

            [DispId(104)]
            void DownloadComplete();

            // Document title changed.

            [DispId(113)]
            void TitleChange([In] [MarshalAs(UnmanagedType.BStr)] string text);

            // Fires when the PutProperty method has been called.

            [DispId(112)]
            void PropertyChange([In] [MarshalAs(UnmanagedType.BStr)] string szProperty);

            // A new page is about to be navigated to.
            // URL = URL to navigate to
            // flags is reserved for future use. TargetFrameName = Name of frame to display document
            // PostData = data for POST. Headers = Headers for http request.
            [DispId(250)]
            void BeforeNavigate2([In] [MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL, [In] ref object flags, [In] ref object targetFrameName, [In] ref object postData, [In] ref object headers, [In] [Out] ref bool cancel);

            // New Window should be created.
            [DispId(251)]
            void NewWindow2([In] [Out] [MarshalAs(UnmanagedType.IDispatch)] ref object pDisp, [In] [Out] ref bool cancel);

            // Navigation to a new resource is complete.
            [DispId(252)]
            void NavigateComplete2([In] [MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL);

            // Document has been completely loaded and initialized.
            // When this event fires, the document object model (DOM) for the given document or frame has been completely constructed.
            // At this time, no assurances can be made about external resources, such as style sheets and images, that the document references.
            [DispId(259)]
            void DocumentComplete([In] [MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL);

            // Host window should close.
            [DispId(253)]
            void OnQuit();

            // Control should be made visible or invisble.
            [DispId(254)]
            void OnVisible([In] bool visible);

            // Show the host's toolbar.
            [DispId(255)]
            void OnToolBar([In] bool toolBar);

            // Show the host's menu.
            [DispId(256)]
            void OnMenuBar([In] bool menuBar);

            // Show the host's status bar.
            [DispId(257)]
            void OnStatusBar([In] bool statusBar);

            // Show the host in full screen mode.
            [DispId(258)]
            void OnFullScreen([In] bool fullScreen);

            // The browser object is launched in theater mode.
            [DispId(260)]
            void OnTheaterMode([In] bool theaterMode);

            // Window with new attributes should be created.
            [DispId(262)]
            void WindowSetResizable([In] bool resizable);

            // The size or position of the browser window has been changed with the intent to move
            // the window to the specified position. We recommend that you size and position the
            // browser and its container accordingly. SetWindowPos or MoveWindow would be
            // appropriate methods for sizing and positioning the browser object.
            [DispId(264)]
            void WindowSetLeft([In] int left);

            // The size or position of the browser window has been changed with the intent to move
            // the window to the specified position. We recommend that you size and position the
            // browser and its container accordingly. SetWindowPos or MoveWindow would be
            // appropriate methods for sizing and positioning the browser object.
            [DispId(265)]
            void WindowSetTop([In] int top);

            // The size or position of the browser window has been changed with the intent to move
            // the window to the specified position. We recommend that you size and position the
            // browser and its container accordingly. SetWindowPos or MoveWindow would be
            // appropriate methods for sizing and positioning the browser object.
            [DispId(266)]
            void WindowSetWidth([In] int width);

            // The size or position of the browser window has been changed with the intent to move
            // the window to the specified position. We recommend that you size and position the
            // browser and its container accordingly. SetWindowPos or MoveWindow would be
            // appropriate methods for sizing and positioning the browser object.
            [DispId(267)]
            void WindowSetHeight([In] int height);

            // Window is to be closed. cancel defaults to VARIANT_TRUE, meaning it is an error to
            // close the window if an event sink does not set it to VARIANT_FALSE.
            [DispId(263)]
            void WindowClosing([In] bool isChildWindow, [In] [Out] ref bool cancel);

            // The container should convert client units to host window coordinates. The container
            // should modify the contents of cx and cy, performing the conversion in place. The
            // new values are relative to (and should be offset, if necessary) the origin of the*
            // host window itself, rather than the origin of the containing desktop.
            [DispId(268)]
            void ClientToHostWindow([In] [Out] ref long cx, [In] [Out] ref long cy);

            // The secure state of the browser window has changed.
            [DispId(269)]
            void SetSecureLockIcon([In] int secureLockIcon);

            // A file download is about to occur. This event is fired to indicate that a download is
            // about to occur. Applications can hook this event to override the default cancel flag,
            // which instructs the control to download the object. Set the cancel flag to VARIANT_FALSE
            // to cancel the download.
            [DispId(270)]
            void FileDownload([In] [Out] ref bool cancel);

            // This event is sent when a navigation error occurs. Set cancel to non-zero to disable
            // dialog boxes that are natively displayed.
            [DispId(271)]
            void NavigateError([In] [MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL, [In] ref object frame, [In] ref object statusCode, [In] [Out] ref bool cancel);

            // This event is sent when Internet Explorer is being used to print a page and a template
            // needs to be created.
            [DispId(225)]
            void PrintTemplateInstantiation([In] [MarshalAs(UnmanagedType.IDispatch)] object pDisp);

            // This event is sent when Internet Explorer is used to print a page and a template
            // needs to be destroyed.
            [DispId(226)]
            void PrintTemplateTeardown([In] [MarshalAs(UnmanagedType.IDispatch)] object pDisp);

            // This event is sent by Internet Explorer to notify the container that the page count
            // has changed.
            [DispId(227)]
            void UpdatePageStatus([In] [MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object nPage, [In] ref object fDone);

            // The privacy impacted state of the browser has changed.
            [DispId(272)]
            void PrivacyImpactedStateChange([In] bool bImpacted);
        }
    }
}
