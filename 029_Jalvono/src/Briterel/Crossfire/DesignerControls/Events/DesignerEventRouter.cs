/*
 * Keeps a list of registered designer handlers and re-raises five designer events, passing each On
 * method's sender and arguments straight to that event's subscribers.
 */
using System;
using System.Collections.Generic;
using Briterel.Crossfire.Presenters.Events;

namespace Briterel.Crossfire.DesignerControls.Events
{
    /// <summary>
    /// Raises the designer events to their subscribers and keeps the registered designer handlers.
    /// </summary>
    public class DesignerEventRouter : IDesignerEventRouter
    {
        /// <summary>
        /// Keeps registration order; UnRegisterEventHandler is the only path here that calls a
        /// handler's Unregister.
        /// </summary>
        private readonly List<IDesignerHandler> handlers = new List<IDesignerHandler>();

        public event SelectedRegionChangedHandler SelectedRegionChanged;

        public event SelectionChangedHandler SelectionChanged;

        public event SelectedSectionChangedHandler SelectedSectionChanged;

        public event ContentSectionChangeHandler ContentSectionChanged;

        public event EventHandler BeforeSave;

        /// <summary>
        /// A null handler throws; registering the same handler twice leaves a single entry, as
        /// judged by the list's Contains.
        /// </summary>
        public void RegisterEventHandler(IDesignerHandler handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            if (!this.handlers.Contains(handler))
            {
                this.handlers.Add(handler);
            }
        }

        public void UnRegisterEventHandler(IDesignerHandler handler)
        {
            // Null or unregistered handlers are ignored, so Unregister runs only for a handler
            // that was in the list.
            if (handler != null && this.handlers.Remove(handler))
            {
                handler.Unregister();
            }
        }

        public void OnSelectedRegionChanged(object sender, SelectedRegionChangedArgs args)
        {
            // With no subscribers the null-conditional call does nothing.
            this.SelectedRegionChanged?.Invoke(sender, args);
        }

        public void OnSelectionChanged(object sender, SelectionChangedArgs args)
        {
            this.SelectionChanged?.Invoke(sender, args);
        }

        public void OnSelectedSectionChanged(object sender, SelectedSectionChangedArgs args)
        {
            this.SelectedSectionChanged?.Invoke(sender, args);
        }

        public void OnContentSectionChanged(object sender, ContentSectionChangedArgs args)
        {
            this.ContentSectionChanged?.Invoke(sender, args);
        }

        public void OnBeforeSave(object sender, EventArgs eventArgs)
        {
            this.BeforeSave?.Invoke(sender, eventArgs);
        }
    }
}
