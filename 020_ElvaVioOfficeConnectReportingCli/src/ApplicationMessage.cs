using ElvaVio.Common;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// A prompt with its own buttons. The dialog shows the message and returns the id of the
    /// button pressed; <see cref="GetButtonResult{T}(string)"/> turns that id back into an answer.
    /// </summary>
    public class ApplicationMessage
    {
        public ApplicationMessage(string message, IEnumerable<ApplicationMessageButton> buttons, string defaultCancelMessageButtonId = null)
        {
            Message = message;
            Buttons = Throw.IfNull(buttons, nameof(buttons)).ToList();
            DefaultCancelMessageButtonId = defaultCancelMessageButtonId;
        }

        public string Message { get; }

        public IEnumerable<ApplicationMessageButton> Buttons { get; }

        /// <summary>
        /// The id of the button that stands for closing the dialog without an answer.
        /// </summary>
        public string DefaultCancelMessageButtonId { get; }

        /// <summary>
        /// A button of this message that carries a <typeparamref name="T"/> gives
        /// <see cref="MessageResult.Custom"/> with its value; the cancel button gives
        /// <see cref="MessageResult.Cancel"/>; any other id, or none, gives
        /// <see cref="MessageResult.Close"/>.
        /// </summary>
        public ApplicationMessageButtonResult<T> GetButtonResult<T>(string buttonId)
        {
            var button = Buttons.FirstOrDefault(b => b.Id == buttonId);
            if (button is ApplicationMessageButton<T> typedButton)
            {
                return new ApplicationMessageButtonResult<T>(MessageResult.Custom, typedButton.Value);
            }

            if (button != null && (button.Id == DefaultCancelMessageButtonId || button.Id == ApplicationMessageButton.Cancel.Id))
            {
                return new ApplicationMessageButtonResult<T>(MessageResult.Cancel, default(T));
            }

            return new ApplicationMessageButtonResult<T>(MessageResult.Close, default(T));
        }
    }
}
