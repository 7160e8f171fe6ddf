/*
 * Builds a type info provider for FDT 1.2.x DTMs from a ProgID and an XML device type info
 * fragment, and exposes what it reads from that XML. The constructor stores the raw inputs in a
 * small data-contract object, then FinishInitialization parses the XML. The parsed values are
 * name, vendor, version, classification, protocols, help infos, dataset formats and type variants,
 * all set on the base provider. The icon name, icon, icon collection and bitmaps are built lazily
 * from the stored XML and cached; UseDeviceTypeVariant rewrites the XML to one subset and clears
 * those caches. Serialize writes only the data object, and TryDeserialize rebuilds an instance by
 * running the same parsing again. Fdt12XDeviceTypeVariant lists the subset definitions found in
 * the XML and swaps the static type info element for a chosen one.
 */
using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.Functions;
using Fdt.Persistence;
using OEMFDTContainer.Runtime.Persistence.Version320.Internal;
using OEMFDTContainer.Runtime.Persistence.Version320.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml;

namespace OEMFDTContainer.Runtime.Persistence.Version320.TypeInfoProviders
{
    /// <summary>
    /// Holds one type subset definition read from the device type info XML: its subset key, display
    /// name and order code. Instances come from GetTypeVariants and are handed back to
    /// UseTypeVariant, which looks the subset up again by its Variant key.
    /// </summary>
    [global::System.Serializable()]
    public class Fdt12XDeviceTypeVariant
    {
        /// <summary>
        /// Protected Ctor to create a variant for a device type after deserialization
        /// </summary>
        protected internal Fdt12XDeviceTypeVariant(string variant, string variantInfo, string orderCode)
        {
            Variant = variant;
            VariantInfo = variantInfo;
            OrderCode = orderCode;
        }

        public string Variant
        {
            get;
            private set;
        }
        public string VariantInfo
        {
            get;
            private set;
        }
        public string OrderCode
        {
            get;
            private set;
        }

        /// <summary>
        /// Replaces the static device type info element with a clone of the subset definition whose
        /// key equals variant.Variant, and writes the document back through the ref parameter. A
        /// null variant or empty XML returns at once and leaves xmlData untouched. If either node
        /// is missing, xmlData is still replaced by the reserialized form of the parsed document.
        /// </summary>
        internal static void UseTypeVariant(Fdt12XDeviceTypeVariant variant, ref string xmlData)
        {
            if (variant == null)
                return;

            if (String.IsNullOrEmpty(xmlData))
                return;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlData);

            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(doc.NameTable);
            namespaceManager.AddNamespace(KnownConstants.DeviceProfileTargetNamespace, KnownConstants.InternalNamespace);

            XmlNode staticTypeInfo = doc.SelectSingleNode(KnownXmlNodes.StaticInfoDeviceTypeInfoXPath, namespaceManager);
            if (staticTypeInfo != null)
            {
                // The subset key is inserted into a format string to build an XPath that is
                // evaluated relative to the static type info element.
                string path = String.Format(CultureInfo.InvariantCulture, KnownXmlNodes.StaticInfoDeviceTypeInfoTypeSubsetDefinitionXPathFormatString, variant.Variant);
                XmlNode node = staticTypeInfo.SelectSingleNode(path, namespaceManager);
                if (node != null)
                {
                    // The clone is needed because node lives inside the element being replaced.
                    // Replacing through the parent keeps the new element at the old element's
                    // position.
                    staticTypeInfo.ParentNode.ReplaceChild(node.Clone(), staticTypeInfo);
                }
            }

            xmlData = doc.OuterXml;
        }

        /// <summary>
        /// Collects each subset definition under the static device type info into an array, in
        /// document order. The result is an empty array, not null, when the XML has no subset
        /// definitions.
        /// </summary>
        internal static Fdt12XDeviceTypeVariant[] GetTypeVariants(string xmlData, DtmCategory dtmType)
        {
            IList variants = new ArrayList();

            //to be sure it's a wellformed xml data
            XmlDocument doc = XmlHelper.GetWellformedXml(xmlData, dtmType);

            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(doc.NameTable);
            namespaceManager.AddNamespace(KnownConstants.DeviceProfileTargetNamespace, KnownConstants.InternalNamespace);

            XmlNodeList nodes = doc.SelectNodes(KnownXmlNodes.StaticInfoDeviceTypeTypeSubsetDefinitionsXPath, namespaceManager);
            if (nodes != null && nodes.Count > 0)
            {
                foreach (XmlNode node in nodes)
                {
                    XmlAttributeCollection attrs = node.Attributes;
                    //TypeSubsetDefinition-->Subset attribute
                    XmlAttribute attr = attrs[XmlConstants.DeviceSubsetAttribute];
                    string variant = attr.Value;
                    //TypeSubsetDefinition-->Device Name attribute
                    attr = attrs[XmlConstants.DeviceNameAttribute];
                    // Name and order code are optional; a missing attribute becomes an empty
                    // string rather than null.
                    string variantInfo = attr != null ? attr.Value : String.Empty;
                    attr = attrs[XmlConstants.DeviceOrderCodeAttribute];
                    string orderCode = attr != null ? attr.Value : String.Empty;
                    variants.Add(new Fdt12XDeviceTypeVariant(variant, variantInfo, orderCode));
                }
            }
            Fdt12XDeviceTypeVariant[] variantTypes = new Fdt12XDeviceTypeVariant[variants.Count];
            variants.CopyTo(variantTypes, 0);
            return variantTypes;
        }
    }

    /// <summary>
    /// <para>
    /// This class is thread safe <br />
    /// If FDT 1.2.1devolopment is done, this class may be rename to 
    /// the Fdt121TypeInfoProvider or is use in conjunction with 
    /// a other version specific TypeInfoProvider
    /// </para>
    /// </summary>
    [global::System.Serializable()]
    public class Fdt12xTypeInfoProvider : TypeInfoProvider
    {
        /// <summary>
        /// Shared compiled pattern used by TryConvertToGuid before Guid.TryParse. It has no
        /// anchors, so any GUID-like run anywhere in the string passes this step, and TryParse then
        /// decides.
        /// </summary>
        private static readonly Regex guidRegex = new Regex("([A-Ha-h0-9]{8}-?([A-Ha-h0-9]{4}-?){3}[A-Ha-h0-9]{12})", RegexOptions.Compiled);
        /// <summary>
        /// The only state Serialize persists: ProgID, raw type info XML, FDT version string and DTM
        /// category. Every other value is derived from these in FinishInitialization.
        /// </summary>
        private readonly TypeInfoProviderFdt1Data _data;

        #region private members
        /// <summary>
        /// Lazy caches filled by Icon, DeviceIcon, DeviceIcons and DeviceBitmaps from the current
        /// XML. UseDeviceTypeVariant resets them to null so they are rebuilt from the rewritten
        /// XML.
        /// </summary>
        private string _deviceIconName;
        private Icon _deviceIcon;
        private IconCollection _icons;
        private BitmapCollection _bitmaps;
        /// <summary>
        /// Raw supported formats read from the XML. Being non-null also stops EvaluateFdt121Data
        /// from reading the list again on the same instance.
        /// </summary>
        private DataSetFormat[] _supportedDataFormatInfos;
        #endregion

        #region ctor
        /// <summary>
        /// Validates the inputs, then InitializeData stores them and parses the XML. An empty
        /// ProgID throws ArgumentException and a null one ArgumentNullException. An empty XML
        /// string is accepted and leaves every parsed property unset, while malformed XML ends in
        /// an ArgumentException from EvaluateXmlStaticTypeInfo.
        /// </summary>
        internal Fdt12xTypeInfoProvider(DtmCategory dtmCategory, string progId, string xmlTypeInfo, FDTVersion supportedFdtVersion)
            : this()
        {
            if (String.IsNullOrEmpty(progId))
                throw progId == null ? new ArgumentNullException("progId", MessagesResources.ArgumentNullExceptionInvalidProgId)
                                     : new ArgumentException(MessagesResources.ArgumentExceptionInvalidProgId, "progId");

            if (xmlTypeInfo == null)
                throw new ArgumentNullException("xmlTypeInfo", MessagesResources.ArgumentNullExceptionInvalidDtmDeviceTypeInfoXmlFragment);
            if (supportedFdtVersion == null)
                throw new ArgumentNullException("supportedFdtVersion", MessagesResources.ArgumentNullExceptionInvalidFdtVersionObject);

            InitializeData(progId, xmlTypeInfo, supportedFdtVersion, dtmCategory);
        }
        /// <summary>
        /// class to store public data 
        /// </summary>
        internal Fdt12xTypeInfoProvider()
        {
            _data = new TypeInfoProviderFdt1Data();
        }
        /// <summary>
        /// class to store public data and initialize the new instance
        /// based on the given serialization data
        /// </summary>
        private Fdt12xTypeInfoProvider(TypeInfoProviderFdt1Data data)
        {
            _data = data;
            FinishInitialization();
        }
        #endregion

        #region public properties
        /// <summary>
        /// Set from the XML classification attribute, or DTMClassification.All when that attribute
        /// is absent.
        /// </summary>
        public DTMClassification Classification
        {
            get;
            private set;
        }
        public string DtmProgId
        {
            get { return _data.DtmProgId; }
        }
        /// <summary>
        /// Parsed as a decimal integer from the XML. GetComparingValueItems renders it in
        /// hexadecimal, so 26 becomes "1A".
        /// </summary>
        public int IDVersion { get; protected set; }
        public string XmlDeviceTypeInfo { get { return _data.TypeInfoXml; } }
        #endregion

        #region public protected override properties
        public override FdtList<DeviceClassification> Classifications { get; protected set; }
        public override Fdt12XDeviceTypeVariant[] Fdt12XDeviceTypeVariants { get; protected set; }
        /// <summary>
        /// Gets the unique Icon-Name (NOT add path prefix!)
        /// of the display icon with DeviceState = DTMDeviceState.Active
        /// Use <see cref="DeviceIcon"/> instead to get the Microsoft.Icon for the DTM
        /// </summary>
        public string Icon
        {
            // Resolved on first read from DeviceIcons for the Active state. A missing entry is
            // stored as an empty string, and because the check uses IsNullOrEmpty, an empty result
            // is looked up again on every read.
            get
            {
                if (String.IsNullOrEmpty(_deviceIconName))
                    _deviceIconName = DeviceIcons[DTMDeviceState.Active] ?? String.Empty;

                return _deviceIconName;
            }
        }
        #endregion

        #region public properties
        /// <summary>
        /// Gets all bitmaps (if available) provided by 
        /// the device type info xml
        /// </summary>
        public BitmapCollection DeviceBitmaps
        {
            get
            {
                if (_bitmaps == null)
                    _bitmaps = new BitmapCollection(XmlDeviceTypeInfo);

                return _bitmaps;
            }
        }
        #endregion

        #region public protected override properties
        /// <summary>
        /// Gets the Icon of the display icon with DtmDevcieState: DTMDeviceState.Active <br />       
        /// </summary>
        public override Icon DeviceIcon
        {
            get
            {
                // Built once from the Icon name through IconHelper and kept until
                // UseDeviceTypeVariant clears it.
                if (_deviceIcon == null)
                    _deviceIcon = IconHelper.CreateIcon(Icon);

                return _deviceIcon;
            }
        }
        public override DtmCategory DTMType
        {
            get { return _data.DtmCategory; }
        }
        public override FDTVersion SupportedFDTVersion
        {
            // Parsed from the stored string on every read, which is how the version survives a
            // serialization round trip.
            get { return FDTVersion.Parse(_data.SupportedFdtVersion); }
        }
        /// <summary>
        /// A collection of all device icons
        /// </summary>
        internal IconCollection DeviceIcons
        {
            get
            {
                if (_icons == null)
                    _icons = new IconCollection(DTMType, XmlDeviceTypeInfo);

                return _icons;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Narrows the stored XML to the given variant and drops the cached icon and bitmap data so
        /// they are rebuilt from the new XML. Name, vendor, protocols, variants and the other
        /// parsed properties are not evaluated again here; they keep the values read at
        /// construction.
        /// </summary>
        public void UseDeviceTypeVariant(Fdt12XDeviceTypeVariant variant)
        {
            if (variant == null)
                throw new ArgumentNullException("variant");

            string xml = _data.TypeInfoXml;
            Fdt12XDeviceTypeVariant.UseTypeVariant(variant, ref xml);
            _data.TypeInfoXml = xml;
            _deviceIconName = null;
            _deviceIcon = null;
            _icons = null;
            _bitmaps = null;
        }
        /// <summary>
        /// Orders first by active icon name, compared ordinally and case-insensitively, then defers
        /// to the base comparison. Null or any object that is not a Fdt12xTypeInfoProvider gives 1,
        /// so it sorts before this instance.
        /// </summary>
        public override int CompareTo(object other)
        {
            if (this == other)
                return 0;

            Fdt12xTypeInfoProvider otherProvider = other as Fdt12xTypeInfoProvider;
            if (otherProvider == null)
                return 1;

            int nRet = String.Compare(Icon, otherProvider.Icon, StringComparison.OrdinalIgnoreCase);
            if (nRet != 0)
                return nRet;

            return base.CompareTo(other);
        }
        /// <summary>
        /// Writes only the data object; the parsed values are recomputed when TryDeserialize builds
        /// a new instance.
        /// </summary>
        public override byte[] Serialize()
        {
            StandardSerializer ser = new StandardSerializer(null);
            return ser.Serialize<TypeInfoProviderFdt1Data>(_data, null);
        }
        /// <summary>
        /// Returns null when the bytes cannot be read as this data contract; otherwise parsing runs
        /// again through the private constructor.
        /// </summary>
        internal static Fdt12xTypeInfoProvider TryDeserialize(byte[] serializationData)
        {
            StandardSerializer ser = new StandardSerializer(null);
            TypeInfoProviderFdt1Data data = ser.TryDeserialize<TypeInfoProviderFdt1Data>(serializationData, null);
            if (data == null)
                return null;

            return new Fdt12xTypeInfoProvider(data);
        }
        #endregion

        #region protected override methods
        /// <summary>
        /// Extends the base comparing values with the trimmed ProgID, the classification name and
        /// IDVersion in hexadecimal.
        /// </summary>
        protected override List<string> GetComparingValueItems()
        {
            List<string> items = base.GetComparingValueItems();
            items.Add(TrimCompareString(DtmProgId));
            items.Add(Classification.ToString());
            items.Add(IDVersion.ToString("X"));
            return items;
        }
        protected override string[] GetIdentifierItems()
        {
            return GetIdentifierItems(this);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Returns false with Guid.Empty for null, for strings the pattern rejects and for strings
        /// Guid.TryParse rejects.
        /// </summary>
        private static bool TryConvertToGuid(string guid, out Guid convertedGuid)
        {
            bool isGuid = false;
            convertedGuid = Guid.Empty;
            if (guid != null && guidRegex.IsMatch(guid))
            {
                isGuid = Guid.TryParse(guid, out convertedGuid);
            }
            return isGuid;
        }
        /// <summary>
        /// FDT 1.2.1 type infos with a non-empty ID are identified by that GUID, plus the version
        /// when VersionSensitiveForDeviceType is set. All others fall back to vendor, name, the
        /// optional version and both protocol strings.
        /// </summary>
        private static string[] GetIdentifierItems(Fdt12xTypeInfoProvider data)
        {
            if (data.SupportedFDTVersion == FDTVersion.FdtVersion121 && data.ID != Guid.Empty)
            {
                return GetFdt121IdentifierItems(data.ID, data.Version);
            }

            return GetFdt12IdentifierItems(data.Name, data.Vendor, data.Version, BuildProtocolsString(data.RequiredProtocols), BuildProtocolsString(data.SupportedProtocols));
        }
        private static string[] GetFdt121IdentifierItems(Guid id, string version)
        {
            List<string> items = new List<string>();
            items.Add(GuidConverter.GuidToString(id));
            if (VersionSensitiveForDeviceType)
                items.Add(TrimCompareString(version));

            return items.ToArray();
        }
        private static string[] GetFdt12IdentifierItems(string name, string vendor, string version, string requiredProtocols, string supportedProtocols)
        {
            List<string> items = new List<string>();
            items.Add(TrimCompareString(vendor));
            items.Add(TrimCompareString(name));
            if (VersionSensitiveForDeviceType)
                items.Add(TrimCompareString(version));

            items.Add(requiredProtocols);
            items.Add(supportedProtocols);
            return items.ToArray();
        }
        /// <summary>
        /// Fills all information (class member data).
        /// </summary>
        private void InitializeData(string progId, string xmlTypeInfo, FDTVersion supportedFdtVersion, DtmCategory dtmCategory)
        {
            _data.DtmCategory = dtmCategory;
            _data.DtmProgId = progId;
            _data.TypeInfoXml = xmlTypeInfo;
            _data.SupportedFdtVersion = supportedFdtVersion.ToString();
            FinishInitialization();
        }
        /// <summary>
        /// An empty XML skips every evaluation, leaving the parsed properties at their defaults and
        /// Fdt12XDeviceTypeVariants null.
        /// </summary>
        private void FinishInitialization()
        {
            if (String.IsNullOrEmpty(XmlDeviceTypeInfo))
                return;

            EvaluateXmlStaticTypeInfo();
            EvaluateSupportedProtocols();
            EvaluateRequiredProtocols();
            EvaluateHelpInfos();
            EvaluateFdt121Data();
            Fdt12XDeviceTypeVariants = Fdt12XDeviceTypeVariant.GetTypeVariants(XmlDeviceTypeInfo, DTMType);
        }
        /// <summary>
        /// Communication DTMs read the gateway type info node, and every other category reads the
        /// device type info node. Any failure inside the try is rethrown as ArgumentException with
        /// the original as inner exception. Such failures include malformed XML, a missing node or
        /// an attribute that does not parse.
        /// </summary>
        private void EvaluateXmlStaticTypeInfo()
        {
            bool isCommunicationDtm = DTMType.CompareTo(DtmCategory.CommunicationDtm) == 0;

            XmlDocument doc = new XmlDocument();

            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(doc.NameTable);
            namespaceManager.AddNamespace(KnownConstants.AutomationInternalNamespace, KnownConstants.AutomationNamespace);
            namespaceManager.AddNamespace(KnownConstants.DeviceProfileTargetNamespace, KnownConstants.InternalNamespace);
            namespaceManager.AddNamespace(KnownConstants.AutomationInternalNamespace, isCommunicationDtm ? KnownConstants.GatewayTargetNamespace : KnownConstants.DeviceTypeTargetNamespace);
            try
            {
                doc.LoadXml(XmlDeviceTypeInfo);

                //read type id
                string path = isCommunicationDtm ? KnownXmlNodes.GatewayTypeInfoXPath : KnownXmlNodes.DeviceTypeInfoXPath;
                XmlNode typeInfoNode = doc.SelectSingleNode(path, namespaceManager);
                XmlAttributeCollection attrs = typeInfoNode.Attributes;
                XmlAttribute attr = attrs[XmlConstants.ClassificationAttribute];
                // Enum.Parse ignores case here; a value that names no DTMClassification member
                // throws and is wrapped below.
                Classification = attr != null ? (DTMClassification)Enum.Parse(typeof(DTMClassification), attr.Value, true) : DTMClassification.All;

                attr = attrs[XmlConstants.ManufacturerDeviceTypeId];
                // The ID is only taken from the XML while it is still Guid.Empty, so a value
                // already set on the base is kept.
                if (attr != null && ID == Guid.Empty)
                    ID = new Guid(attr.Value);


                attr = attrs[XmlConstants.DeviceTypeIdDefinitionVersionAttribute];
                if (attr != null)
                {
                    IDVersion = int.Parse(attr.Value, CultureInfo.InvariantCulture);
                }

                XmlNode identificationNode = typeInfoNode.SelectSingleNode(KnownXmlNodes.StaticInfoDeviceTypeIdentificationXPath, namespaceManager);
                attrs = identificationNode.Attributes;
                //name attribute
                attr = attrs[XmlConstants.NameAttribute];
                // The name attribute is required: without it the exception raised here is wrapped
                // as ArgumentException by the catch below.
                Name = attr.Value;
                //release attribute
                attr = attrs[XmlConstants.ReleaseAttribute];
                if (attr != null)
                    Version = attr.Value;
                //Date attribute
                attr = attrs[XmlConstants.DateAttribute];
                if (attr != null)
                    Date = attr.Value;
                //vendor attribute
                attr = attrs[XmlConstants.MfrNameAttribute];
                if (attr != null)
                    Vendor = attr.Value;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(MessagesResources.ArgumentExceptionInvalidDeviceTypeInfoXml, ex);
            }
        }
        private void EvaluateSupportedProtocols()
        {
            SupportedProtocols = XmlHelper.GetSupportedBusProtocols(XmlDeviceTypeInfo);
            // For DtmCategory.someIpDevice, an empty supported list is replaced by the required
            // protocols read from the XML.
            if (DTMType == DtmCategory.someIpDevice && SupportedProtocols.Length == 0)
                SupportedProtocols = XmlHelper.GetRequiredBusProtocols(XmlDeviceTypeInfo);
        }
        private void EvaluateRequiredProtocols()
        {
            // RequiredProtocols is null for someIpDevice and read from the XML for every other
            // category.
            RequiredProtocols = DTMType.CompareTo(DtmCategory.someIpDevice) != 0 ? XmlHelper.GetRequiredBusProtocols(XmlDeviceTypeInfo) : null;
        }
        private void EvaluateHelpInfos()
        {
            HelpInfos = HelpInfo.GetHelpInfos(XmlDeviceTypeInfo, DTMType);
        }
        /// <summary>
        /// Runs only for FDT 1.2.1. It takes the current dataset format from the XML unless one
        /// with a non-empty Id is already set. It then builds SupportedDataSetFormats from the XML
        /// entries whose ids convert to GUIDs, dropping the others without error.
        /// </summary>
        private void EvaluateFdt121Data()
        {
            if (SupportedFDTVersion == FDTVersion.FdtVersion121)
            {
                if (CurrentDataSetFormat == null || CurrentDataSetFormat.Id == Guid.Empty)
                {
                    Guid guid;
                    DataSetFormat format = XmlHelper.GetCurrentDataSetFormat(XmlDeviceTypeInfo);
                    if (format != null && TryConvertToGuid(format.ID, out guid))
                    {
                        CurrentDataSetFormat = new DatasetFormat(guid);
                    }
                }

                // After deserialization this runs on a fresh instance whose field is still null,
                // so the list is read from the stored XML.
                if (_supportedDataFormatInfos == null)
                {
                    FdtList<DatasetFormat> validList = new FdtList<DatasetFormat>();
                    _supportedDataFormatInfos = XmlHelper.GetSupportedDataSetFormats(XmlDeviceTypeInfo);
                    foreach (DataSetFormat format in _supportedDataFormatInfos)
                    {
                        Guid guid;
                        if (TryConvertToGuid(format.ID, out guid))
                        {
                            validList.Add(new DatasetFormat(guid));
                        }
                    }
                    SupportedDataSetFormats = GetValidList(validList);
                }
            }
        }
        #endregion

        #region nested types
        /// <summary>
        /// Contains all DTM data which have to be serialized
        /// </summary>
        [DataContract()]
        private class TypeInfoProviderFdt1Data
        {
            [DataMember(Name = "p")]
            public string DtmProgId { get; set; }
            [DataMember(Name = "i")]
            public string TypeInfoXml { get; set; }
            [DataMember(Name = "v")]
            public string SupportedFdtVersion { get; set; }
            [DataMember(Name = "c")]
            public DtmCategory DtmCategory { get; set; }
        }
        #endregion
    }
}
