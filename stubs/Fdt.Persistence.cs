// Stand-in for the FDT 2 framework (namespace Fdt.Persistence): the names under which an FDT 1.2.x device type XML is read.
namespace Fdt.Persistence
{
    /// <summary>
    /// Namespace prefixes and namespaces of the device type XML.
    /// </summary>
    public static class KnownConstants
    {
        /// <summary>The prefix of the namespace that holds the device type variants.</summary>
        public const string DeviceProfileTargetNamespace = "dp";

        /// <summary>The namespace that holds the device type variants.</summary>
        public const string InternalNamespace = "http://www.fdt-jws.com/Fdt12/DTM/DeviceTypeDTM";

        /// <summary>The prefix of the namespace that holds the type information.</summary>
        public const string AutomationInternalNamespace = "fdt";

        /// <summary>The FDT namespace.</summary>
        public const string AutomationNamespace = "http://www.fdt-jws.com/Fdt12";

        /// <summary>The namespace of a communication DTM's type information.</summary>
        public const string GatewayTargetNamespace = "http://www.fdt-jws.com/Fdt12/BusInformation";

        /// <summary>The namespace of a device DTM's type information.</summary>
        public const string DeviceTypeTargetNamespace = "http://www.fdt-jws.com/Fdt12/DTM/DeviceTypeDTM";
    }

    /// <summary>
    /// XPaths into the device type XML.
    /// </summary>
    public static class KnownXmlNodes
    {
        /// <summary>The type information of a device DTM.</summary>
        public const string DeviceTypeInfoXPath = "//fdt:DTMDeviceType";

        /// <summary>The type information of a communication DTM.</summary>
        public const string GatewayTypeInfoXPath = "//fdt:DTMDeviceType";

        /// <summary>The identification within the type information.</summary>
        public const string StaticInfoDeviceTypeIdentificationXPath = "fdt:Identification";

        /// <summary>The type information that a variant replaces.</summary>
        public const string StaticInfoDeviceTypeInfoXPath = "//dp:DTMDeviceType";

        /// <summary>The type information of the variant {0}, within the type information.</summary>
        public const string StaticInfoDeviceTypeInfoTypeSubsetDefinitionXPathFormatString = "dp:TypeSubsetDefinitions/dp:TypeSubsetDefinition[@Subset='{0}']/dp:DTMDeviceType";

        /// <summary>The variants.</summary>
        public const string StaticInfoDeviceTypeTypeSubsetDefinitionsXPath = "//dp:TypeSubsetDefinition";
    }

    /// <summary>
    /// Attribute names of the device type XML.
    /// </summary>
    public static class XmlConstants
    {
        /// <summary>The DTM classification.</summary>
        public const string ClassificationAttribute = "Classification";

        /// <summary>The manufacturer's device type identifier.</summary>
        public const string ManufacturerDeviceTypeId = "ManufacturerDeviceTypeId";

        /// <summary>The version of the device type identifier's definition.</summary>
        public const string DeviceTypeIdDefinitionVersionAttribute = "DeviceTypeIdDefinitionVersion";

        /// <summary>The device type name.</summary>
        public const string NameAttribute = "Name";

        /// <summary>The device type release.</summary>
        public const string ReleaseAttribute = "Release";

        /// <summary>The device type date.</summary>
        public const string DateAttribute = "Date";

        /// <summary>The manufacturer's name.</summary>
        public const string MfrNameAttribute = "MfrName";

        /// <summary>The variant's key.</summary>
        public const string DeviceSubsetAttribute = "Subset";

        /// <summary>The variant's device name.</summary>
        public const string DeviceNameAttribute = "Name";

        /// <summary>The variant's order code.</summary>
        public const string DeviceOrderCodeAttribute = "OrderCode";
    }
}
