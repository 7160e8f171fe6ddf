#pragma warning disable CA1710, CA1716, CA1711, CA1721, CA2204, CA2227
using System;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Internal
{
    /// <summary>
    /// define the interface of the object which wants to calculate hash value against byte content.
    /// </summary>
    public interface IHashCalculator : System.IDisposable
    {
        /// <summary>
        /// Gets the hash value.
        /// </summary>
        /// <value>
        /// The hash value.
        /// </value>
        byte[] Hash
        {
            // Only a getter is declared, so code using this interface can read the hash but cannot
            // assign it.
            get;
        }

        /// <summary>
        /// Appends the content.
        /// </summary>
        /// <param name="data">The data.</param>
        void AppendContent(byte[] data);
    }
}
