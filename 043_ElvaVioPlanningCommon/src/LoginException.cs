using System;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Thrown when signing in fails: the message is shown to the user and the error code, when the
    /// service gave one, says why.
    /// </summary>
    [Serializable]
    public class LoginException : Exception
    {
        public LoginException()
        {
        }

        public LoginException(string message)
            : base(message)
        {
        }

        public LoginException(string message, string errorCode)
            : base(message)
        {
            this.ErrorCode = errorCode;
        }

        public LoginException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected LoginException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            this.ErrorCode = info?.GetString(nameof(this.ErrorCode));
        }

        /// <summary>
        /// Gets the error code the service returned, or null.
        /// </summary>
        public string ErrorCode { get; }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(this.ErrorCode), this.ErrorCode);
        }
    }
}
