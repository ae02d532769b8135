/*
 * Immutable message pairing a connection state change with text; DialogManager cancels its tracked
 * dialogs when it handles a Disconnected one.
 */
namespace RTLSStart.Classes
    {
    public class MessageClass
        {
        public enum EnumMessageType
            {
            Connected,
            Disconnected
            }


        public EnumMessageType MessageType { get; }
        public string Message { get; }


        public MessageClass(EnumMessageType messageType, string message)
            {
            MessageType = messageType;
            Message = message;
            }
        }
    }
