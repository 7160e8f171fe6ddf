#pragma warning disable CA1707, CA1710, CA1721
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Fdt;
using Fdt.Dtm;

using OEMFDTContainer.Runtime.Persistence.Version320.Internal;

namespace OEMFDTContainer.Runtime.Persistence.Version320.TypeInfoProviders
{
    /// <summary>
    /// Represents the type information provider.
    /// </summary>
    public abstract class TypeInfoProvider : System.IComparable
    {
        /// <summary>
        /// The comparing value.  
        /// </summary>
        private string comparingValue;

        /// <summary>
        /// identifier.  
        /// </summary>
        private string identifier;

        /// <summary>
        /// name.  
        /// </summary>
        private string name;

        /// <summary>
        /// version.  
        /// </summary>
        private string version;

        /// <summary>
        /// date.  
        /// </summary>
        private string date;

        /// <summary>
        /// vendor.  
        /// </summary>
        private string vendor;

        /// <summary>
        /// identifier.  
        /// </summary>
        private Guid id;

        /// <summary>
        /// supported protocols.  
        /// </summary>
        private BusCategory[] supportedProtocols;

        /// <summary>
        /// required protocols.  
        /// </summary>
        private BusCategory[] requiredProtocols;

        /// <summary>
        /// help information.  
        /// </summary>
        private HelpInfo[] helpInfos;

        /// <summary>
        /// current data set format.  
        /// </summary>
        private DatasetFormat currentDataSetFormat;

        /// <summary>
        /// supported data set formats.  
        /// </summary>
        private FdtList<DatasetFormat> supportedDataSetFormats;

        /// <summary>
        /// a value indicating whether to use device type version as a compare setup.
        /// </summary>
        private static bool versionSensitiveForDeviceType = true;

        /// <summary>
        /// Specifies the list of DtmExt classification information. It can be NULL if DTM does not support this section.
        /// </summary>
        /// <value>
        /// The list of classification information.
        /// </value>
        public abstract FdtList<DeviceClassification> Classifications
        {
            get;
            protected set;
        }

        /// <summary>
        /// Specifies the DTM type. This is defined by the DTM.
        /// </summary>
        public abstract DtmCategory DTMType
        {
            get;
        }

        /// <summary>
        /// Gets or sets the FDT 12X device type variants.
        /// </summary>
        public abstract Fdt12XDeviceTypeVariant[] Fdt12XDeviceTypeVariants
        {
            get;
            protected set;
        }

        /// <summary>
        /// Specifies the highest FDT major and minor version supported by the DTM.
        /// </summary>
        public abstract FDTVersion SupportedFDTVersion
        {
            get;
        }

        /// <summary>
        /// The small icon for the device.
        /// </summary>
        /// <value>
        /// The device icon.
        /// </value>
        public abstract Icon DeviceIcon
        {
            get;
        }

        /// <summary>
        /// Serializes the type information to a byte stream.
        /// </summary>
        /// <returns>The byte stream of serialized data.</returns>
        public abstract byte[] Serialize();

        /// <summary>
        /// Generates the identifier for verifying that a device type description stored in the EDD was correctly read. For FDT2.x this identifier is generated from all the attributes in TDTypeInfo(see section 5.3.5).
        /// For FDT1.2.x this identifier is generated from all the attributes in the TDDDeviceTypeList: If the device type list contains exactly one entry the identifier is generated from all the attributes in TDDeviceType, if more than one entry exists the identifier has to be generated from the value of the attributes TDDeviceType.DeviceType, TDDeviceType.Name, TDDeviceType.Vendor and TDDeviceType.Version.
        /// </summary>
        /// <returns>The identifier.</returns>
        /// <exception cref="InvalidOperationException">Any needed data isn't ready.</exception>
        protected abstract string[] GetIdentifierItems();

        /// <summary>
        /// Prevents a default instance of the <see cref="TypeInfoProvider"/> class from being created.
        /// </summary>
        internal TypeInfoProvider()
        {
            // Version and Vendor start as empty strings while Name and Date start as null.
            // TrimCompareString turns null and empty into the same empty string, so the comparing
            // value cannot tell these starting states apart.
            this.Version = string.Empty;
            this.Vendor = string.Empty;
        }

        /// <summary>
        /// Specifies the device name.
        /// </summary>
        public string Name
        {
            get => this.name;

            // Identifier and ComparingValue are built on first read and then cached. Setting Name,
            // Version, Vendor, Date or ID after either has been read leaves the cached value as it
            // was, so set these first.
            protected set => this.name = value;
        }

        /// <summary>
        /// Specifies the device Version.
        /// </summary>
        public string Version
        {
            get => this.version;

            protected set => this.version = value;
        }

        /// <summary>
        /// Specifies the device dates for creation.
        /// </summary>
        public string Date
        {
            get => this.date;

            protected set => this.date = value;
        }

        /// <summary>
        /// Specifies the manufacturer.
        /// </summary>
        public string Vendor
        {
            get => this.vendor;

            protected set => this.vendor = value;
        }

        /// <summary>
        /// Specifies the ID of the device type than identifies uniquely the device type within the manufacturer's scope.
        /// </summary>
        public Guid ID
        {
            get => this.id;
            protected set => this.id = value;
        }

        /// <summary>
        /// Specifies the list of supported protocol identifications defined by the DTM capability list that can be used if only one DTM for this device is available in the DTM catalogue.
        /// </summary>
        public BusCategory[] SupportedProtocols
        {
            get => this.supportedProtocols;

            protected set => this.supportedProtocols = value;
        }

        /// <summary>
        /// A special asset of the device. This information is used in the DTM Catalogue. See FDT2.2 Specification Part C section "Type definition tree for DTMCatalog.xsd".
        /// </summary>
        public BusCategory[] RequiredProtocols
        {
            get => this.requiredProtocols;

            protected set => this.requiredProtocols = value;
        }

        /// <summary>
        /// Specifies a file that contains text in HTML format that can be displayed in a browser offered by the ASM or with a HELP dialog offered by the DTM.
        /// </summary>
        public HelpInfo[] HelpInfos
        {
            get => this.helpInfos;

            protected set => this.helpInfos = value;
        }

        /// <summary>
        /// Specifies a help declaration essential for DTMs that have data set files for upload or download. The values are enumerated in TDDDataSetFormat.
        /// </summary>
        public DatasetFormat CurrentDataSetFormat
        {
            get => this.currentDataSetFormat;

            protected set => this.currentDataSetFormat = value;
        }

        /// <summary>
        /// Gets or sets a list of dataset formats.
        /// Specifies an additional help declaration if the data set is upload/downloaded to the correct format. It is a DTM observer. It is NULL if DTM does not support this function.
        /// </summary>
        public FdtList<DatasetFormat> SupportedDataSetFormats
        {
            get => this.supportedDataSetFormats;

            protected set => this.supportedDataSetFormats = value;
        }

        /// <summary>
        /// The device identifier.
        /// </summary>
        public string Identifier => this.identifier ?? (this.identifier = Combine(this.GetIdentifierItems()));

        /// <summary>
        /// A value indicating whether to use device type version as a compare setup. FALSE means do not use version.
        /// </summary>
        internal static bool VersionSensitiveForDeviceType
        {
            get => TypeInfoProvider.versionSensitiveForDeviceType;

            // This is static, so the setting applies to every provider at once. A comparing value
            // already cached on an instance is not rebuilt when the setting changes.
            set => TypeInfoProvider.versionSensitiveForDeviceType = value;
        }

        /// <summary>
        /// The value to compare.
        /// </summary>
        internal string ComparingValue => this.comparingValue ?? (this.comparingValue = this.GetComparingValue());

        /// <summary>
        /// Creates the specified FDT2.
        /// </summary>
        /// <param name="fdt2TypeInfo">The FDT2 type info.</param>
        /// <returns>The device type.</returns>
        /// <exception cref="System.ArgumentNullException">Argument is null.</exception>
        public static TypeInfoProvider Create(TypeInfo fdt2TypeInfo)
        {
            if (fdt2TypeInfo is null)
            {
                throw new System.ArgumentNullException(global::SRR.TypeInfoProvider_TypeInfoIsNull);
            }

            // This overload always yields an Fdt2TypeInfoProvider, whatever subclass of TypeInfo
            // is passed.
            return new Fdt2TypeInfoProvider(fdt2TypeInfo);
        }

        /// <summary>
        /// Creates the type data.
        /// </summary>
        /// <param name="dtmCategory">DTM category.</param>
        /// <param name="dtmProgId">The DTM program identifier.</param>
        /// <param name="dtmDeviceTypeInfo">The DTM device type information.</param>
        /// <param name="supportedFdtVersion">The supported FDT version of DTM.</param>
        /// <returns>The type information provider.</returns>
        public static TypeInfoProvider Create(DtmCategory dtmCategory, string dtmProgId, string dtmDeviceTypeInfo, FDTVersion supportedFdtVersion)
        {
            // None of the four arguments is checked here; they go to the FDT 1.2.x provider as
            // given.
            return new Fdt12xTypeInfoProvider(dtmCategory, dtmProgId, dtmDeviceTypeInfo, supportedFdtVersion);
        }
        /// <summary>
        /// Deserializes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>The type information provider.</returns>
        /// <exception cref="System.NotSupportedException">Data is invalid.</exception>
        public static TypeInfoProvider Deserialize(byte[] data)
        {
            // The FDT 1.2.x reader is tried first, and the FDT 2 reader only when it yields null.
            // Data that both could read therefore always comes back as an FDT 1.2.x provider.
            TypeInfoProvider ret = Fdt12xTypeInfoProvider.TryDeserialize(data);

            if (ret is null)
            {
                ret = Fdt2TypeInfoProvider.TryDeserialize(data);
            }

            // Neither reader recognised the data. This method never returns null.
            if (ret is null)
            {
                throw new System.NotSupportedException(global::SRR.TypeInfoProvider_InvalidData);
            }

            return ret;
        }

        /// <summary>
        /// Compares this instance with the specified <see cref="object" />.
        /// </summary>
        /// <param name="other">The <see cref="TypeInfoProvider" /> to compare with this instance.</param>
        /// <returns>Zero if both are equal, otherwise the ordering of the comparing values.</returns>
        public virtual int CompareTo(object other)
        {
            // Returning early here also skips building the comparing value when an instance is
            // compared with itself.
            if (ReferenceEquals(this, other))
            {
                return 0;
            }

            // Null and objects that are not providers give 1, so a provider always sorts after
            // them.
            if (!(other is TypeInfoProvider tip))
            {
                return 1;
            }

            // Only the comparing values decide the result. Two providers of different subclasses
            // with equal values compare as 0, and so are == as well.
            return string.Compare(this.ComparingValue, tip.ComparingValue, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(TypeInfoProvider a, TypeInfoProvider b)
        {
            // This also covers both sides being null, which gives true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (a is null || b is null)
            {
                return false;
            }

            // Equality goes through the virtual CompareTo, so a subclass that overrides it changes
            // == and != too.
            return a.CompareTo(b) == 0;
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(TypeInfoProvider a, TypeInfoProvider b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Gets the valid list of the Fdt list.
        /// </summary>
        /// <typeparam name="T">The item type.</typeparam>
        /// <param name="a">The input.</param>
        /// <returns>The valid list(null for unavailable case).</returns>
        internal static FdtList<T> GetValidList<T>(FdtList<T> a)
            where T : FdtDatatype<T>
        {
            // An empty list is turned into null, so callers test only for null to know there are
            // no items.
            if (a is null || a.Count <= 0)
            {
                return null;
            }

            return a;
        }

        /// <summary>
        /// Trims the compare string.
        /// </summary>
        /// <param name="value">The value to compare.</param>
        /// <returns>The value after trimming and upper convert.</returns>
        protected static string TrimCompareString(string value)
        {
            // Null and empty both give an empty string. A value of only whitespace also ends up
            // empty after Trim.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // The invariant culture keeps the result the same under every current culture.
            // Example: "  Abc 1.0 " gives "ABC 1.0".
            return value.Trim().ToUpperInvariant();
        }

        /// <summary>
        /// Builds the string of supported or required protocols.
        /// </summary>
        /// <param name="protocols">The protocols.</param>
        /// <returns>The string of the protocols.</returns>
        protected static string BuildProtocolsString(IEnumerable<Guid> protocols)
        {
            // Null gives the same result as an empty sequence: an empty string.
            if (protocols is null)
            {
                return string.Empty;
            }

            // Items are joined in the order given, so the same protocols in a different order give
            // a different string. Example: two GUIDs starting 1a2b3c4d and 5e6f7a8b give
            // "1A2B3C4D+5E6F7A8B". An empty GUID adds an empty item, so { Guid.Empty, first }
            // gives "+1A2B3C4D".
            return string.Join("+", protocols.Select(a => FormatGuid(a)).ToArray());
        }

        /// <summary>
        /// Builds the string of supported or required protocols.
        /// </summary>
        /// <param name="protocols">The protocols.</param>
        /// <returns>The string of the protocols.</returns>
        protected static string BuildProtocolsString(IEnumerable<BusCategory> protocols)
        {
            if (protocols is null)
            {
                return string.Empty;
            }

            // Null entries are dropped before ProtocolId is read, which keeps them from throwing
            // NullReferenceException. The entries that remain keep their order.
            return BuildProtocolsString(protocols.Where(a => !(a is null)).Select(a => a.ProtocolId));
        }

        /// <summary>
        /// Gets the value to compare in list format.
        /// </summary>
        /// <returns>List of strings.</returns>
        /// <exception cref="InvalidOperationException">Any needed data isn't ready.</exception>
        protected virtual List<string> GetComparingValueItems()
        {
            // The items are matched by position when values are compared, so reordering, adding or
            // removing an item changes every comparing value. Overrides that append items keep
            // these first. ID, DTMType and SupportedFDTVersion go in without TrimCompareString;
            // their case differences are ignored only by the OrdinalIgnoreCase comparison.
            return new List<string>()
            {
                TrimCompareString(this.Name),
                TrimCompareString(this.Vendor),
                TrimCompareString(this.Version),
                TrimCompareString(this.Date),
                GuidConverter.GuidToString(this.ID),
                this.DTMType.ToString(),
                this.SupportedFDTVersion.ToString(),
            };
        }

        /// <summary>
        /// Formats the GUID.
        /// </summary>
        /// <param name="value">The GUID.</param>
        /// <returns>The GUID string to use.</returns>
        private static string FormatGuid(Guid value)
        {
            // An empty GUID gives an empty string, not "00000000".
            if (value == Guid.Empty)
            {
                return string.Empty;
            }

            // Format "N" gives 32 lowercase hex digits without hyphens. Only the first 8 are kept,
            // in upper case, so GUIDs that share their first 8 digits format alike. Example:
            // 1a2b3c4d-0000-... gives "1A2B3C4D".
            return value.ToString("N").Substring(0, 8).ToUpperInvariant();
        }

        /// <summary>
        /// Combines the specified strings.
        /// </summary>
        /// <param name="items">The strings to combine.</param>
        /// <returns>The combined string to use.</returns>
        private static string Combine(string[] items)
        {
            // Items are joined with no separator, so item boundaries are not kept. Example: {
            // "AB", "C" } and { "A", "BC" } both give "ABC".
            return string.Join(string.Empty, items);
        }

        /// <summary>
        /// Gets the value to compare.
        /// </summary>
        /// <returns>The value to compare.</returns>
        /// <exception cref="InvalidOperationException">Any needed data isn't ready.</exception>
        private string GetComparingValue()
        {
            // Any exception from the items, such as InvalidOperationException when data isn't
            // ready, passes through to the caller. Because the cache is set only on success, the
            // next read of ComparingValue tries again.
            var items = this.GetComparingValueItems();

            // NUL separates the items, so { "AB", "C" } gives "AB\0C" and { "A", "BC" } gives
            // "A\0BC". These stay distinct unless an item itself holds a NUL.
            return string.Join("\0", items.ToArray());
        }
    }
}
