using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace ElvaVio.Common.Office.CustomUi
{
    /// <summary>
    /// The object an add-in hands to Office for its custom UI. Office calls the callbacks below by
    /// the names the custom UI XML gives (onAction="OnAction", getEnabled="GetEnabled" ...); each
    /// finds the control by the id Office passes and answers from that control. An exception
    /// thrown by a control goes to <see cref="UnhandledExceptionHandler"/> instead of to Office.
    /// </summary>
    [ComVisible(true)]
    public abstract class CustomUiManager : IRibbonExtensibility
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomUiManager"/> class.
        /// </summary>
        protected CustomUiManager()
        {
            this.Controls = new OfficeControlCollection();
        }

        /// <summary>
        /// Gets the controls whose callbacks this manager answers.
        /// </summary>
        protected OfficeControlCollection Controls { get; }

        /// <summary>
        /// Gets the action that receives the exceptions thrown while a callback runs.
        /// </summary>
        protected abstract Action<Exception> UnhandledExceptionHandler { get; }

        /// <summary>
        /// Gets the custom UI XML for the provided ribbon.
        /// </summary>
        /// <param name="RibbonID">The id of the ribbon Office loads.</param>
        /// <returns>The custom UI XML.</returns>
        public abstract string GetCustomUI(string RibbonID);

        /// <summary>
        /// The onAction callback of a button: runs the button's action.
        /// </summary>
        /// <param name="control">The control Office reports.</param>
        public void OnAction(IRibbonControl control)
        {
            this.Run(control, c => (c as Button)?.OnAction?.Invoke());
        }

        /// <summary>
        /// The onAction callback of a toggle button or check box: runs the control's action with
        /// its new pressed state.
        /// </summary>
        /// <param name="control">The control Office reports.</param>
        /// <param name="pressed"><c>true</c> when the control is now pressed.</param>
        public void OnPressedAction(IRibbonControl control, bool pressed)
        {
            this.Run(control, c => (c as PressableControl)?.OnAction?.Invoke(pressed));
        }

        /// <summary>
        /// The getEnabled callback.
        /// </summary>
        /// <param name="control">The control Office reports.</param>
        /// <returns><c>true</c> when the control is enabled.</returns>
        public bool GetEnabled(IRibbonControl control)
        {
            return this.Read(control, c => c?.IsEnabled?.Invoke() ?? true, false);
        }

        /// <summary>
        /// The getVisible callback.
        /// </summary>
        /// <param name="control">The control Office reports.</param>
        /// <returns><c>true</c> when the control is visible.</returns>
        public bool GetVisible(IRibbonControl control)
        {
            return this.Read(control, c => c?.IsVisible?.Invoke() ?? true, false);
        }

        /// <summary>
        /// The getPressed callback of a toggle button or check box.
        /// </summary>
        /// <param name="control">The control Office reports.</param>
        /// <returns><c>true</c> when the control is pressed.</returns>
        public bool GetPressed(IRibbonControl control)
        {
            return this.Read(control, c => (c as PressableControl)?.IsPressed?.Invoke() ?? false, false);
        }

        /// <summary>
        /// The getLabel callback.
        /// </summary>
        /// <param name="control">The control Office reports.</param>
        /// <returns>The label of the control.</returns>
        public string GetLabel(IRibbonControl control)
        {
            return this.Read(control, c => c?.GetLabel != null ? c.GetLabel() : c?.Label, null);
        }

        /// <summary>
        /// The getScreentip callback.
        /// </summary>
        /// <param name="control">The control Office reports.</param>
        /// <returns>The screen tip of the control.</returns>
        public string GetScreentip(IRibbonControl control)
        {
            return this.Read(control, c => c?.GetScreenTip != null ? c.GetScreenTip() : c?.ScreenTip, null);
        }

        /// <summary>
        /// The getImage callback.
        /// </summary>
        /// <param name="control">The control Office reports.</param>
        /// <returns>The image of the control.</returns>
        public Image GetImage(IRibbonControl control)
        {
            return this.Read(control, c => c?.Image, null);
        }

        /// <summary>
        /// Finds the control with the provided id.
        /// </summary>
        /// <param name="id">The id of the control.</param>
        /// <returns>The control, or <c>null</c> when there is none.</returns>
        protected virtual OfficeControl FindControl(string id)
        {
            return this.Controls.FirstOrDefault(c => c.Id == id);
        }

        private void Run(IRibbonControl control, Action<OfficeControl> action)
        {
            this.Read(
                control,
                c =>
                {
                    action(c);
                    return true;
                },
                false);
        }

        /// <summary>
        /// Reads a value from the control with the id Office reports (<c>null</c> when there is
        /// none); the fallback is returned when the read throws.
        /// </summary>
        private T Read<T>(IRibbonControl control, Func<OfficeControl, T> read, T fallback)
        {
            try
            {
                return read(this.FindControl(control.Id));
            }
            catch (Exception exception)
            {
                this.UnhandledExceptionHandler?.Invoke(exception);
                return fallback;
            }
        }
    }
}
