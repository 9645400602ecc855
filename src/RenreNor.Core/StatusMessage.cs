/*
 * Pairs a text with a message category and declares a handler delegate taking a whole message, so
 * progress can be reported as one object.
 */
namespace RenreNor.Core
{
    /// <summary>
    /// Represents a status update, such as for reporting progress on a process.
    /// </summary>
    public class StatusMessage
    {
        /// <summary>
        /// Handlers get the message object itself, so they can read both text and type and could
        /// change either, since both setters are public.
        /// </summary>
        public delegate void StatusChangedEventHandler(StatusMessage message);

        /// <summary>
        /// Different types of status messages.
        /// </summary>
        public enum StatusMessageType
        {
            /// <summary>
            /// The status message is an error/exception description.
            /// </summary>
            Error = 0,

            /// <summary>
            /// The status message is a success message.
            /// </summary>
            Success = 1,

            /// <summary>
            /// The status message is a standard status message (the default type).
            /// </summary>
            Status = 2,

            /// <summary>
            /// The status message is some other type of communication.
            /// </summary>
            Other = 3,

            /// <summary>
            /// The status message tells of a step of the process.
            /// </summary>
            Info = 4,

            /// <summary>
            /// The status message tells of data that was changed.
            /// </summary>
            Update = 5,

            /// <summary>
            /// The status message tells that the process has finished.
            /// </summary>
            Complete = 6,

            /// <summary>
            /// The status message tells that a step finished well.
            /// </summary>
            Ok = 7
        }

        public string Message
        {
            get;
            set;
        }

        public StatusMessageType MessageType
        {
            get;
            set;
        }

        /// <summary>
        /// Neither argument is checked, so a null message or an undefined enum value is stored as
        /// given.
        /// </summary>
        public StatusMessage(string message, StatusMessageType type)
        {
            Message = message;
            MessageType = type;
        }
    }
}
