using System.IO;
using System.Runtime.Serialization.Json;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Internal
{
    /// <summary>
    /// Provides topology node data serialization to the specified typed <c>byte[]</c> array and deserialization of the type from that array.
    /// Type information is not serialized.
    /// </summary>
    public sealed class SimpleSerializer
    {
        /// <summary>
        /// Serializes the specified value to a byte array.
        /// </summary>
        /// <typeparam name="T">Arbitrary type.</typeparam>
        /// <param name="value">The value to serialize.</param>
        /// <returns>The serialized form of the value.</returns>
        public byte[] Serialize<T>(T value)
        {
            // The serializer is built for the static type T, so the output carries no type
            // information. Deserialize must be called with the same T, or with a type that has a
            // compatible contract.
            var serializer = new DataContractJsonSerializer(typeof(T));
            using (var ms = new MemoryStream())
            {
                serializer.WriteObject(ms, value);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// De-serializes the type from a byte array.
        /// </summary>
        /// <typeparam name="T">The type to de-serialize.</typeparam>
        /// <param name="content">A byte array containing the serialized from of the type.</param>
        /// <returns>The de-serialized type object.</returns>
        public T Deserialize<T>(byte[] content)
        {
            // A null content makes the MemoryStream constructor throw. JSON that does not match
            // T's contract makes ReadObject throw.
            using (var ms = new MemoryStream(content))
                return (T) new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
        }
    }
}
