/*
 * Translates a MessageType into the ResultMessageType of the same name.
 */
using ElvaVio.Common;

namespace ElvaVio.Planning.Client
{
    public static class MessageTypeExtensions
    {
        public static ResultMessageType ToResultMessageType(this MessageType type)
        {
            switch (type)
            {
                case MessageType.Info:
                    return ResultMessageType.Info;

                case MessageType.None:
                    return ResultMessageType.None;

                case MessageType.Warning:
                    return ResultMessageType.Warning;

                case MessageType.Error:
                    return ResultMessageType.Error;

                // Info, None, Warning and Error map to their namesakes; any other value, such as a
                // number cast to MessageType, gives None.
                default:
                    return ResultMessageType.None;
            }
        }
    }
}
