using System;

namespace OEMFDTContainer.Runtime.Exceptions
{
    /// <summary>
    /// The exception that is thrown when persisted data is corrupt.
    /// </summary>
    [Serializable]
    public class DataCorruptionException : Exception
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DataCorruptionException"/>.
        /// </summary>
        /// <param name="innerException">The exception that revealed the corruption, or <c>null</c>.</param>
        /// <param name="message">The message that describes the corruption.</param>
        public DataCorruptionException(Exception innerException, string message)
            : base(message, innerException)
        {
        }
    }
}
