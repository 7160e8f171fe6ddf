/*
 * Wraps an FDT 2 TypeInfo object as a type info provider. It copies product name, revision,
 * manufacturer, id and date onto the base and derives classifications, bus protocols, help infos
 * and dataset formats from the type info. A provider built with another instance takes over that
 * instance's DTM reference, type id, init data, root path and FDT version; otherwise the version
 * is FDT 2. State lives in a data-contract object that TryDeserialize can restore, while Serialize
 * always throws.
 */
using Fdt;
using Fdt.Deployment;
using Fdt.Dtm;
using Fdt.Dtm.Functions;
using Fdt.Utilities;
using OEMFDTContainer.Runtime.Persistence.Version320.Internal;
using OEMFDTContainer.Runtime.Persistence.Version320.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Runtime.Serialization;

namespace OEMFDTContainer.Runtime.Persistence.Version320.TypeInfoProviders
{
    /// <summary>
    /// <para>
    /// This class is thread safe
    /// </para>    
    /// </summary>
    public class Fdt2TypeInfoProvider : TypeInfoProvider
    {
        /// <summary>
        /// Holds the TypeInfo, the FDT version string and the icon; FinishInitialization derives
        /// the base properties from it.
        /// </summary>
        private readonly TypeInfoProviderFdt2Data _data;

        #region private members
        /// <summary>
        /// Raw list taken from the type info; the Classifications getter hands out a filtered clone
        /// of it.
        /// </summary>
        private FdtList<DeviceClassification> _classifications;
        /// <summary>
        /// Set only by the constructor that copies from another provider; the deserialization path
        /// leaves these at their defaults.
        /// </summary>
        private DynamicClassReference _dtmRef;
        private Guid _dtmTypeId;
        private string _dtmInitData;
        private string _dtmRootPath;
        private ReadOnlyCollection<DtmUiManifest> _dtmUiManifests;
        private StaticFunctionInfo _staticFunctionInfo;
        private Fdt12XDeviceTypeVariant[] _variants;
        #endregion

        #region ctor
        /// <summary>
        /// fdt2TypeInfo is read as soon as FinishInitialization runs, so it has to be non-null. The
        /// attached values are copied before the data is initialized, and the other provider's FDT
        /// version replaces the FDT 2 default.
        /// </summary>
        internal Fdt2TypeInfoProvider(TypeInfo fdt2TypeInfo, Fdt2TypeInfoProvider provider = null)
            : this()
        {
            FDTVersion supportedFdtVersion = FDTVersion.FdtVersion2;
            //attach if other type info is not empty
            if (provider != null)
            {
                AttachDtmRef(provider.DtmRef);
                AttachDtmTypeId(provider.DtmTypeId);
                AttachInit(provider.DtmInitData);
                AttachRootPath(provider.DtmRootPath);
                supportedFdtVersion = provider.SupportedFDTVersion;
            }
            InitializeData(fdt2TypeInfo, supportedFdtVersion);
        }
        internal Fdt2TypeInfoProvider()
        {
            _data = new TypeInfoProviderFdt2Data();
        }
        /// <summary>
        /// Deserialization path: adopts the restored data and derives every base property again
        /// from its TypeInfo.
        /// </summary>
        private Fdt2TypeInfoProvider(TypeInfoProviderFdt2Data data)
        {
            _data = data;
            FinishInitialization();
        }
        #endregion

        #region public properties
        public TypeInfo Fdt2TypeInfo { get { return _data.TypeInfo; } }
        public DynamicClassReference DtmRef
        {
            get { return _dtmRef; }
            private set { _dtmRef = value; }
        }
        public Guid DtmTypeId
        {
            get { return _dtmTypeId; }
            private set { _dtmTypeId = value; }
        }
        public string DtmInitData
        {
            get { return _dtmInitData; }
            private set { _dtmInitData = value; }
        }
        public string DtmRootPath
        {
            get { return _dtmRootPath; }
            private set { _dtmRootPath = value; }
        }
        public ReadOnlyCollection<DtmUiManifest> DtmUiManifests
        {
            get { return _dtmUiManifests; }
            private set { _dtmUiManifests = value; }
        }
        public StaticFunctionInfo StaticFunctionInfo
        {
            get { return _staticFunctionInfo; }
            private set { _staticFunctionInfo = value; }
        }
        #endregion

        #region public protected override properties
        public override DtmCategory DTMType
        {
            // The category comes from the type info itself rather than from a separately stored
            // value.
            get { return _data.TypeInfo.DtmCategory; }
        }
        public override FDTVersion SupportedFDTVersion
        {
            get { return FDTVersion.Parse(_data.SupportedFdtVersion); }
        }
        public override Icon DeviceIcon
        {
            // Read from the stored icon data; null unless an icon was set on the data object.
            get { return _data.DeviceIcon; }
        }
        public override FdtList<DeviceClassification> Classifications
        {
            get
            {
                // Returns a clone of the filtered list, so changes to the result do not reach the
                // stored list; null when GetValidList yields null.
                FdtList<DeviceClassification> validList = GetValidList<DeviceClassification>(_classifications);
                if (validList != null)
                    return validList.Clone();
                return null;
            }
            protected set { _classifications = value; }
        }
        /// <summary>
        /// Gets all device type variants accociated with this device type
        /// </summary>
        public override Fdt12XDeviceTypeVariant[] Fdt12XDeviceTypeVariants
        {
            get { return _variants; }
            protected set { _variants = value; }
        }
        #endregion

        #region public protected override methods
        /// <summary>
        /// Orders by the type info Id first, then by the base comparison. Null or any object that
        /// is not a Fdt2TypeInfoProvider gives 1.
        /// </summary>
        public override int CompareTo(object other)
        {
            if (this == other)
                return 0;

            Fdt2TypeInfoProvider otherProvider = other as Fdt2TypeInfoProvider;
            if (otherProvider == null)
                return 1;

            int nRet = Fdt2TypeInfo.Id.CompareTo(otherProvider.Fdt2TypeInfo.Id);
            if (nRet != 0)
                return nRet;

            return base.CompareTo(other);
        }
        public override byte[] Serialize()
        {
            // Always throws: this class can be restored from bytes by TryDeserialize but cannot
            // write itself.
            throw new InvalidOperationException(MessagesResources.NotSupportedExceptionSerializeTypeInfoProviderFdt2);
        }
        /// <summary>
        /// Returns null when the bytes cannot be read as this data contract.
        /// </summary>
        internal static Fdt2TypeInfoProvider TryDeserialize(byte[] serializationData)
        {
            StandardSerializer ser = new StandardSerializer(null);
            TypeInfoProviderFdt2Data data = ser.TryDeserialize<TypeInfoProviderFdt2Data>(serializationData, null);
            if (data == null)
                return null;

            return new Fdt2TypeInfoProvider(data);
        }
        #endregion

        #region protected override methods
        protected override string[] GetIdentifierItems()
        {
            return GetIdentifierItems(this);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Identified by the type info Id, plus the trimmed version when
        /// VersionSensitiveForDeviceType is set.
        /// </summary>
        private static string[] GetIdentifierItems(Fdt2TypeInfoProvider data)
        {
            List<string> items = new List<string>();
            items.Add(GuidConverter.GuidToString(data.ID));
            if (VersionSensitiveForDeviceType)
                items.Add(TrimCompareString(data.Version));

            return items.ToArray();
        }
        /// <summary>
        /// Fills all information (class member data).
        /// </summary>
        private void InitializeData(TypeInfo fdt2TypeInfo, FDTVersion supportedFdtVersion)
        {
            _data.TypeInfo = fdt2TypeInfo;
            _data.SupportedFdtVersion = supportedFdtVersion.ToString();
            FinishInitialization();
        }
        /// <summary>
        /// Copies the identity fields first, so ID and Version are set before anything builds
        /// identifier items from them.
        /// </summary>
        private void FinishInitialization()
        {
            Name = Fdt2TypeInfo.ProductName;
            Version = Fdt2TypeInfo.ProductRevision;
            Vendor = Fdt2TypeInfo.ProductManufacturerName;
            ID = Fdt2TypeInfo.Id;
            Date = Fdt2TypeInfo.Date;

            EvaluateClassifications();
            EvaluateSupportedProtocols();
            EvaluateRequiredProtocols();
            EvaluateStaticFunctionInfo();
            EvaluateHelpInfos();
            EvaluateFdt2TypeInfo();
        }
        /// <summary>
        /// Gets all formats
        /// </summary>
        private void EvaluateFdt2TypeInfo()
        {
            // The used format becomes CurrentDataSetFormat even when it is null. Only
            // read-supported formats feed SupportedDataSetFormats, and a null collection yields an
            // empty list.
            DatasetFormat currentFormat = Fdt2TypeInfo.DatasetFormats.Used;
            FdtList<DatasetFormat> validList = new FdtList<DatasetFormat>();
            if (Fdt2TypeInfo.DatasetFormats.ReadSupported != null)
            {
                foreach (DatasetFormat format in Fdt2TypeInfo.DatasetFormats.ReadSupported)
                {
                    validList.Add(format);
                }
            }

            CurrentDataSetFormat = currentFormat;
            SupportedDataSetFormats = GetValidList(validList);
        }
        private void EvaluateHelpInfos()
        {
            HelpInfos = HelpInfo.GetHelpInfos(Fdt2TypeInfo);
        }
        /// <summary>
        /// Each matching category is cloned, so the provider's arrays do not share BusCategory
        /// instances with the type info.
        /// </summary>
        private void EvaluateSupportedProtocols()
        {
            List<BusCategory> supportedProtocols = new List<BusCategory>();
            foreach (BusCategory category in Fdt2TypeInfo.BusCategories)
            {
                if (category.CommunicationType == BusCategory.CategoryType.Supported)
                {
                    BusCategory supportedCategory = category.Clone();
                    supportedProtocols.Add(supportedCategory);
                }
            }

            SupportedProtocols = supportedProtocols.ToArray();
        }
        private void EvaluateRequiredProtocols()
        {
            List<BusCategory> requiredProtocols = new List<BusCategory>();
            foreach (BusCategory category in Fdt2TypeInfo.BusCategories)
            {
                if (category.CommunicationType == BusCategory.CategoryType.Required)
                {
                    BusCategory requiredCategory = category.Clone();
                    requiredProtocols.Add(requiredCategory);
                }
            }

            RequiredProtocols = requiredProtocols.ToArray();
        }
        /// <summary>
        /// Device and module type infos supply their own classification lists; any other kind of
        /// type info gets an empty list.
        /// </summary>
        private void EvaluateClassifications()
        {
            if (Fdt2TypeInfo is DeviceTypeInfo)
            {
                _classifications = ((DeviceTypeInfo)Fdt2TypeInfo).DeviceClassifications;
            }
            else if (Fdt2TypeInfo is ModuleTypeInfo)
            {
                _classifications = ((ModuleTypeInfo)Fdt2TypeInfo).ModuleClassifications;
            }
            else
            {
                _classifications = new FdtList<DeviceClassification>();
            }
        }
        private void EvaluateStaticFunctionInfo()
        {

        }
        private void AttachDtmRef(DynamicClassReference dtmRef)
        {
            DtmRef = dtmRef;
        }
        private void AttachDtmTypeId(Guid dtmTypeId)
        {
            DtmTypeId = dtmTypeId;
        }
        private void AttachInit(string dtmInit)
        {
            DtmInitData = dtmInit;
        }
        private void AttachRootPath(string dtmRootPath)
        {
            DtmRootPath = dtmRootPath;
        }
        #endregion

        #region nested types
        [DataContract()]
        private class TypeInfoProviderFdt2Data
        {
            /// <summary>
            /// Only this wrapper is a data member; the Icon property below is not serialized
            /// directly.
            /// </summary>
            [DataMember(Name = "i")]
            private IconData _deviceIcon;

            #region public properties
            [DataMember(Name = "t")]
            public TypeInfo TypeInfo { get; set; }
            [DataMember(Name = "v")]
            public string SupportedFdtVersion { get; set; }
            /// <summary>
            /// The setter stores a new IconData wrapper even for a null icon, so after any set the
            /// getter returns whatever that wrapper's Icon yields.
            /// </summary>
            public System.Drawing.Icon DeviceIcon
            {
                get
                {
                    if (_deviceIcon != null)
                        return _deviceIcon.Icon;
                    return null;
                }
                set
                {
                    _deviceIcon = new IconData(value);
                }
            }
            #endregion           
        }
        #endregion
    }
}
