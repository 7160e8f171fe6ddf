/*
 * Reads device type information XML. It wraps a bare fragment in a complete device type info
 * document, extracts the current and additional data set languages as DataSetFormat values, and
 * splits the bus protocols reported by BusCategoryTransformer into supported and required sets.
 * The language readers resolve elements through two namespace prefixes registered on each
 * document, and they return null or an empty array when the XML cannot be parsed.
 */
using System;
using System.Linq;
using System.Xml;
using Fdt;
using Fdt.Dtm;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Internal
{
    internal static class XmlHelper
    {
        public static XmlDocument GetWellformedXml(string content, DtmCategory dtmCategory)
        {
            var doc = new XmlDocument();
            // Content that already begins with the exact root tag is loaded as is; anything else,
            // including a root tag that carries attributes, is treated as a fragment and wrapped.
            // A null content throws here.
            if (!content.StartsWith("<DTMDeviceTypeInfo>"))
            {
                var isCommDtm = dtmCategory == DtmCategory.CommunicationDtm;
                var elementName = isCommDtm ? "CommunicationDtmDeviceTypeInfo" : "FieldDeviceDeviceTypeInfo";
                var unversionedNamespaceUri = "http://www.landezo.com/namespaces/DTMDeviceTypeInfo/Fdt1.3.5x";
                // Opening root tag of the wrapper, declaring the default namespace and the
                // prefixes the wrapped fragment may use.
                var wellformedXml = "<DTMDeviceTypeInfo" + " xmlns=\"" + unversionedNamespaceUri + "\" " + "xmlns:variableTableSchema=\"http://www.landezo.com/namespaces/VariableTableXMLSchema/Fdt1.3.5x\" " + "fdt:version=\"1.2\" xmlns:fdt=\"http://www.landezo.com/fdt\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" dtmVersion=\"\">";
                var deviceIconElement = "<DeviceIcon deviceType=\"0\" path=\"Topology.ico\" id=\"MyIconId\"/>";
                var closingElements = "</FieldDeviceDeviceTypeInfo>";

                // For a communication DTM an extra device icon and one extra level of
                // FieldDeviceDeviceTypeInfo are opened before the content; the second
                // closingElements in the concatenation below closes that level.
                if (isCommDtm)
                {
                    wellformedXml += "<DeviceIcon deviceType=\"0\" path=\"Device.ico\" id=\"MyChannelIconId\"/>";
                    elementName = "FieldDeviceDeviceTypeInfo";
                    wellformedXml += "<" + elementName + ">";
                }
                wellformedXml += "<" + elementName + ">" + content + deviceIconElement + closingElements + (isCommDtm ? closingElements : string.Empty) + "</DTMDeviceTypeInfo>";

                content = wellformedXml;
            }
            // LoadXml throws XmlException when the content or the built wrapper is not
            // well-formed; unlike the language readers, this method does not catch it.
            doc.LoadXml(content);
            return doc;
        }

        public static BusCategory[] GetSupportedBusProtocols(string deviceTypeInfoXml)
        {
            return FilterBusProtocols(deviceTypeInfoXml, true);
        }

        public static BusCategory[] GetRequiredBusProtocols(string deviceTypeInfoXml)
        {
            return FilterBusProtocols(deviceTypeInfoXml, false);
        }

        public static DataSetFormat GetCurrentDataSetFormat(string deviceTypeInfoXml)
        {
            var doc = new XmlDocument();
            var nsMgr = new XmlNamespaceManager(doc.NameTable);
            nsMgr.AddNamespace("v", "http://www.landezo.com/namespaces/VariableTableXMLSchema/Fdt1.3.5x");
            nsMgr.AddNamespace("di", "http://www.landezo.com/namespaces/DTMDeviceTypeInfo/Fdt1.3.5x");

            try
            {
                doc.LoadXml(deviceTypeInfoXml);
            }
            catch
            {
                return null;
            }

            // Only the first Language directly under a VariableTable anywhere in the document is
            // used; a missing one yields null instead of an exception.
            var currentLanguageElement = doc.SelectSingleNode("//v:VariableTable/v:Language", nsMgr);

            if (currentLanguageElement == null)
                return null;

            var currentLanguageAttributes = currentLanguageElement.Attributes;

            // Name is required: a Language element without it throws a NullReferenceException
            // here, while a missing Region becomes an empty string.
            var culture = currentLanguageAttributes["Name"].Value;

            var regionAttribute = currentLanguageAttributes["Region"];
            var region = regionAttribute == null ? string.Empty : regionAttribute.Value;

            return new DataSetFormat(culture, region);
        }

        public static DataSetFormat[] GetSupportedDataSetFormats(string deviceTypeInfoXml)
        {
            var doc = new XmlDocument();
            var nsMgr = new XmlNamespaceManager(doc.NameTable);
            nsMgr.AddNamespace("v", "http://www.landezo.com/namespaces/VariableTableXMLSchema/Fdt1.3.5x");
            nsMgr.AddNamespace("di", "http://www.landezo.com/namespaces/DTMDeviceTypeInfo/Fdt1.3.5x");

            try
            {
                doc.LoadXml(deviceTypeInfoXml);
            }
            catch
            {
                return new DataSetFormat[0];
            }

            // Collects every Language at any depth below any AdditionalLanguages element, in
            // document order.
            var supportedLanguageElements = doc.SelectNodes("//di:AdditionalLanguages//v:Language", nsMgr);

            if (supportedLanguageElements == null || supportedLanguageElements.Count == 0)
                return new DataSetFormat[0];

            var result = new System.Collections.Generic.List<DataSetFormat>();

            foreach (XmlNode languageElement in supportedLanguageElements)
            {
                var attributes = languageElement.Attributes;

                var culture = attributes["Name"].Value;

                var regionAttribute = attributes["Region"];
                var region = regionAttribute == null ? string.Empty : regionAttribute.Value;

                var supportLevel = DataSetFormat.SupportLevelEnum.Unspecified;
                var supportLevelAttribute = attributes["SupportLevel"];
                // Enum.Parse ignores case, so SupportLevel="UNSPECIFIED" yields Unspecified; an
                // unknown value throws ArgumentException instead of being skipped, and an absent
                // attribute keeps Unspecified.
                if (supportLevelAttribute != null)
                    supportLevel = (DataSetFormat.SupportLevelEnum) Enum.Parse(typeof(DataSetFormat.SupportLevelEnum), supportLevelAttribute.Value, true);

                var supportedDataSet = new DataSetFormat(culture, region, supportLevel);
                result.Add(supportedDataSet);
            }

            return result.ToArray();
        }

        private static BusCategory[] FilterBusProtocols(string deviceTypeInfoXml, bool supported)
        {
            // Supported protocols are those whose communication type is Data and required ones are
            // those with Control; for example, a Control entry appears only in
            // GetRequiredBusProtocols.
            var filterBy = supported ? BusCategory.CategoryType.Data : BusCategory.CategoryType.Control;
            return BusCategoryTransformer.GetBusProtocolInfos(deviceTypeInfoXml).Select(a => a.BusCategory).Where(a => a.CommunicationType == filterBy).ToArray();
        }
    }
}
