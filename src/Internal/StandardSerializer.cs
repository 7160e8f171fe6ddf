using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using OEMFDTContainer.Runtime.Exceptions;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Internal
{
    /// <summary>
    /// Provides data serialization to a <c>byte[]</c> array and de-serialization of the type from that array.
    /// Serialization also i.e. type-safe, since it stores type information too.
    /// De-serialization is based on that type info, so the serialized form of a type can be de-serialized without the proper knowledge of the original type.
    /// </summary>
    public sealed class StandardSerializer
    {
        /// <summary>
        /// When this is null, the stored hash is empty and reading never checks integrity.
        /// </summary>
        private readonly IHashCalculator _hashCalculator;

        /// <summary>
        /// Initializes a new instance of <see cref="StandardSerializer"/>.
        /// </summary>
        /// <param name="hashCalculator">An implementation of the hash calculator service. If <c>null</c> the hash calculation/evaluation will be omitted, and the serializer won't detect any content corruption.</param>
        public StandardSerializer(IHashCalculator hashCalculator = null)
        {
            _hashCalculator = hashCalculator;
        }

        /// <summary>
        /// Serializes the specified value to a byte array.
        /// </summary>
        /// <typeparam name="T">Base type of the value.</typeparam>
        /// <param name="value">The value to serialize.</param>
        /// <param name="knownTypes">The enumeration of specific types to support inheritance. (Those types will be the known types of the root type.)</param>
        /// <returns>The serialized form of the value.</returns>
        public byte[] Serialize<T>(T value, IEnumerable<Type> knownTypes = null)
        {
            // The value is serialized on its own and then wrapped in a DataInfo envelope with its
            // type names and hash. Only the envelope is written here.
            var dataInfo = new DataInfo(value, typeof(T), _hashCalculator, knownTypes);
            var serializer = new DataContractJsonSerializer(typeof(DataInfo));
            using (var ms = new MemoryStream())
            {
                serializer.WriteObject(ms, dataInfo);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// De-serializes the value from a byte array.
        /// </summary>
        /// <typeparam name="T">Base type of the value.</typeparam>
        /// <param name="data">The serialized form of the value.</param>
        /// <param name="typeResolver">Resolves the stored known types; if <c>null</c>, assembly qualified type names are resolved.</param>
        /// <returns>The de-serialized value.</returns>
        /// <exception cref="DataCorruptionException">The data is corrupt.</exception>
        public T Deserialize<T>(byte[] data, ITypeResolver typeResolver = null)
        {
            return DeserializeInternal<T>(ReadDataInfo(data), typeResolver);
        }

        /// <summary>
        /// De-serializes the value from a byte array, if the data holds a value of the type.
        /// </summary>
        /// <typeparam name="T">Base type of the value.</typeparam>
        /// <param name="data">The serialized form of the value.</param>
        /// <param name="typeResolver">Resolves the stored known types; if <c>null</c>, assembly qualified type names are resolved.</param>
        /// <returns>The de-serialized value, or <c>null</c> if the data holds a value of another type.</returns>
        /// <exception cref="DataCorruptionException">The data is corrupt.</exception>
        public T TryDeserialize<T>(byte[] data, ITypeResolver typeResolver) where T : class
        {
            var dataInfo = ReadDataInfo(data);
            // Type.GetType with throwOnError false gives null for a type that cannot be loaded, so
            // an unloadable stored type returns null instead of throwing. Integrity is checked
            // only after the type matches.
            return TypeSourceMatchesToType(dataInfo.SourceType, typeof(T)) ? DeserializeInternal<T>(dataInfo, typeResolver) : null;
        }

        private static DataInfo ReadDataInfo(byte[] data)
        {
            using (var ms = new MemoryStream(data))
                return (DataInfo) new DataContractJsonSerializer(typeof(DataInfo)).ReadObject(ms);
        }

        private T DeserializeInternal<T>(DataInfo dataInfo, ITypeResolver typeResolver)
        {
            // The hash is checked before the content is decoded, so tampered content fails with
            // DataCorruptionException and not with a serializer error.
            dataInfo.ValidateIntegrity(_hashCalculator);
            using (var ms = new MemoryStream(dataInfo.Content))
                return (T) new DataContractJsonSerializer(typeof(T), dataInfo.GetKnownTypes(typeResolver ?? new SimpleTypeResolver())).ReadObject(ms);
        }

        private static bool TypeSourceMatchesToType(string typeSource, Type type)
        {
            var sourceType = Type.GetType(typeSource, false);
            return sourceType != null && type.IsAssignableFrom(sourceType);
        }

        [DataContract]
        private class DataInfo
        {
            [DataMember(Name = "k")]
            private string[] _knownTypes;

            [DataMember(Name = "c")]
            private string _content;

            [DataMember(Name = "h")]
            private string _hash;

            [DataMember(Name = "A")]
            public string SourceType { get; private set; }

            public DataInfo(object value, Type type, IHashCalculator hashCalculator, IEnumerable<Type> knownTypes = null)
            {
                var serializer = new DataContractJsonSerializer(type, knownTypes);
                using (var ms = new MemoryStream())
                {
                    serializer.WriteObject(ms, value);
                    // The runtime type is stored rather than T, so TryDeserialize also accepts
                    // derived types. A null value falls back to T.
                    SourceType = (value?.GetType() ?? type).AssemblyQualifiedName;
                    // This is read after WriteObject and includes the types passed in by the
                    // caller.
                    _knownTypes = serializer.KnownTypes.Select(a => a.AssemblyQualifiedName).ToArray();
                    _content = Convert.ToBase64String(ms.ToArray());
                    // The hash covers SourceType, the content and the known types, so it must be
                    // computed after all three are set.
                    _hash = CalcHash(hashCalculator);
                }
            }

            public byte[] Content => Convert.FromBase64String(_content);

            public System.Collections.ObjectModel.ReadOnlyCollection<Type> GetKnownTypes(ITypeResolver typeResolver)
            {
                var knownTypes = _knownTypes.Select(typeResolver.GetType).ToList();
                // Every resolved known type must carry a data contract attribute, otherwise the
                // data is treated as corrupt.
                if (knownTypes.Any(a => !a.IsDefined(typeof(DataContractAttribute), false) && !a.IsDefined(typeof(CollectionDataContractAttribute), false)))
                    throw new DataCorruptionException(null, "The persisted known types must be data contracts. Type information: " + SourceType);

                return knownTypes.AsReadOnly();
            }

            public void ValidateIntegrity(IHashCalculator hashCalculator)
            {
                // Data written without a hash calculator has an empty hash and is accepted
                // unchecked.
                if (_hash == string.Empty)
                    return;

                var hash = CalcHash(hashCalculator);
                if (hash == string.Empty)
                    return; // Validation can be switched off by not specifying a hash calculator.

                if (hash != _hash)
                    throw new DataCorruptionException(null, "The persisnted data is corrupt. Type information: " + SourceType);
            }

            private string CalcHash(IHashCalculator hashCalculator)
            {
                if (hashCalculator == null)
                    return string.Empty;

                // The append order must match between writing and reading. Changing it makes every
                // stored hash fail validation.
                hashCalculator.AppendContent(Encoding.UTF8.GetBytes(SourceType));
                hashCalculator.AppendContent(Encoding.UTF8.GetBytes(_content));
                foreach (var knownType in _knownTypes)
                    hashCalculator.AppendContent(Encoding.UTF8.GetBytes(knownType));

                return Convert.ToBase64String(hashCalculator.Hash);
            }
        }
    }
}
