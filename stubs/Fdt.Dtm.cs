// Stand-in for the FDT 2 framework (namespace Fdt.Dtm): only the members that the persistence library calls.
using System;
using System.Runtime.Serialization;

namespace Fdt.Dtm
{
    /// <summary>
    /// The category of a DTM.
    /// </summary>
    public enum DtmCategory
    {
        /// <summary>A device DTM.</summary>
        Device,

        /// <summary>A communication DTM.</summary>
        CommunicationDtm,

        /// <summary>A device DTM reached over IP.</summary>
        someIpDevice,
    }

    /// <summary>
    /// The device state that an icon stands for.
    /// </summary>
    public enum DTMDeviceState
    {
        /// <summary>Every state.</summary>
        All,

        /// <summary>Always.</summary>
        Always,

        /// <summary>Never.</summary>
        Never,

        /// <summary>The active state, shown by the icon for every state.</summary>
        Active = All,
    }

    /// <summary>
    /// The classification of an FDT 1.2.x DTM.
    /// </summary>
    public enum DTMClassification
    {
        /// <summary>Not classified.</summary>
        All,

        /// <summary>A device DTM.</summary>
        Device,

        /// <summary>A communication DTM.</summary>
        Communication,
    }

    /// <summary>
    /// The type information of an FDT 2 DTM.
    /// </summary>
    [DataContract]
    public class TypeInfo
    {
        /// <summary>Gets or sets the type identifier.</summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>Gets or sets the product name.</summary>
        [DataMember]
        public string ProductName { get; set; }

        /// <summary>Gets or sets the product revision.</summary>
        [DataMember]
        public string ProductRevision { get; set; }

        /// <summary>Gets or sets the manufacturer's name.</summary>
        [DataMember]
        public string ProductManufacturerName { get; set; }

        /// <summary>Gets or sets the date.</summary>
        [DataMember]
        public string Date { get; set; }

        /// <summary>Gets or sets the DTM category.</summary>
        [DataMember]
        public DtmCategory DtmCategory { get; set; }

        /// <summary>Gets or sets the supported and required protocols.</summary>
        [DataMember]
        public FdtList<BusCategory> BusCategories { get; set; }

        /// <summary>Gets or sets the data set formats.</summary>
        [DataMember]
        public DatasetFormats DatasetFormats { get; set; }

        /// <summary>Gets or sets the documents.</summary>
        [DataMember]
        public FdtList<Document> Documents { get; set; }
    }

    /// <summary>
    /// The type information of an FDT 2 device DTM.
    /// </summary>
    [DataContract]
    public class DeviceTypeInfo : TypeInfo
    {
        /// <summary>Gets or sets the device classifications.</summary>
        [DataMember]
        public FdtList<DeviceClassification> DeviceClassifications { get; set; }
    }

    /// <summary>
    /// The type information of an FDT 2 module DTM.
    /// </summary>
    [DataContract]
    public class ModuleTypeInfo : TypeInfo
    {
        /// <summary>Gets or sets the module classifications.</summary>
        [DataMember]
        public FdtList<DeviceClassification> ModuleClassifications { get; set; }
    }

    /// <summary>
    /// A classification of a device.
    /// </summary>
    [DataContract]
    public class DeviceClassification : FdtDatatype<DeviceClassification>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceClassification"/> class.
        /// </summary>
        /// <param name="id">The classification identifier.</param>
        public DeviceClassification(Guid id)
        {
            Id = id;
        }

        /// <summary>Gets the classification identifier.</summary>
        [DataMember]
        public Guid Id { get; private set; }
    }

    /// <summary>
    /// The data set formats of a DTM.
    /// </summary>
    [DataContract]
    public class DatasetFormats
    {
        /// <summary>Gets or sets the format in use.</summary>
        [DataMember]
        public DatasetFormat Used { get; set; }

        /// <summary>Gets or sets the formats that can be read.</summary>
        [DataMember]
        public FdtList<DatasetFormat> ReadSupported { get; set; }
    }

    /// <summary>
    /// A document of a DTM.
    /// </summary>
    [DataContract]
    public class Document : FdtDatatype<Document>
    {
        [DataMember(Name = "PathOrUrl")]
        private string _pathOrUrl;

        /// <summary>
        /// The kind of a document.
        /// </summary>
        public enum DocumentClassification
        {
            /// <summary>A help document.</summary>
            Help,

            /// <summary>A manual.</summary>
            Manual,
        }

        /// <summary>Gets or sets the classification.</summary>
        [DataMember]
        public DocumentClassification Classification { get; set; }

        /// <summary>Gets or sets the label.</summary>
        [DataMember]
        public string Label { get; set; }

        /// <summary>Gets or sets the path or URL of the document.</summary>
        public Uri PathOrUrl
        {
            get { return _pathOrUrl == null ? null : new Uri(_pathOrUrl, UriKind.RelativeOrAbsolute); }
            set { _pathOrUrl = value?.OriginalString; }
        }

        /// <summary>Gets or sets the help context.</summary>
        [DataMember]
        public string Help { get; set; }

        /// <summary>Gets or sets the language.</summary>
        [DataMember]
        public string Language { get; set; }
    }
}
