using System;
using System.Runtime.Serialization;
using Fdt.Dtm;
using OEMFDTContainer.Runtime.Persistence.Version320.TypeInfoProviders;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Internal
{
    /// <summary>
    /// Stores a DTM's type information data and the type information data extraction logic based on the <see cref="TypeInfoProvider"/> object.
    /// </summary>
    [DataContract]
    internal class TypeInfoData
    {
        /// <summary>
        /// Only the provider's Base64 text is persisted, under the key "d"; Provider itself is not
        /// a data member. PreSerialize must run before writing, and PostDeserialize after reading,
        /// or the provider is lost.
        /// </summary>
        [DataMember(Name = "d")]
        private string _providerData;

        /// <summary>
        /// Initializes a new instance of <see cref="TypeInfoData"/> with a <c>null</c> reference as the <see cref="Provider"/>.
        /// </summary>
        public TypeInfoData()
        {
        }

        /// <summary>
        /// Gets/sets a <see cref="TypeInfoProvider"/> instance which is able to perform the actual type information extraction logic.
        /// </summary>
        public TypeInfoProvider Provider { get; set; }

        /// <summary>
        /// Gets an instance of <see cref="FDTVersion"/> which contains the represented DTM's FDT version information.
        /// </summary>
        public FDTVersion FdtVersion => Provider.SupportedFDTVersion;

        /// <summary>
        /// Gets an instance of <see cref="DtmCategory"/> which contains the represented DTM's category information.
        /// </summary>
        public DtmCategory DtmCategory => Provider.DTMType;

        /// <summary>
        /// Provides an opportunity for the <see cref="TypeInfoProvider"/> object to serialize its content.
        /// </summary>
        public void PreSerialize()
        {
            // No provider is stored as an empty string, which PostDeserialize maps back to null.
            _providerData = Provider == null ? string.Empty : Convert.ToBase64String(Provider.Serialize());
        }

        /// <summary>
        /// Provides an opportunity for the <see cref="TypeInfoProvider"/> object to de-serialize its serialized content.
        /// </summary>
        public void PostDeserialize()
        {
            // An empty string means no provider, as written by PreSerialize. Any other value must
            // be Base64 of the bytes from Provider.Serialize.
            if (_providerData.Length == 0)
                Provider = null;
            else
                Provider = TypeInfoProvider.Deserialize(Convert.FromBase64String(_providerData));
        }
    }
}
