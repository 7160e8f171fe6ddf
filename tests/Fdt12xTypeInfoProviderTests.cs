/*
 * Tests for the provider that describes FDT 1.2.x DTMs by parsing their device type XML together
 * with a ProgID, category and FDT version. Most tests build the provider through the Device helper
 * from the shipped DeviceDtm.xml, optionally edited with string replacements, and check the parsed
 * values. Further tests cover bus categories, help entries, icons, switching to a device type
 * variant, and the serialize/deserialize round trip. They also cover comparison and equality, the
 * Identifier under both version-sensitivity settings, and argument checks. One test flips the
 * static VersionSensitiveForDeviceType flag and restores it in a finally block, because later
 * tests expect the default value of true.
 */
using System;
using System.Linq;
using Fdt;
using Fdt.Dtm;
using OEMFDTContainer.Runtime.Persistence.Version320.Internal;
using OEMFDTContainer.Runtime.Persistence.Version320.Resources;
using OEMFDTContainer.Runtime.Persistence.Version320.TypeInfoProviders;
using Xunit;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Tests
{
    public class Fdt12xTypeInfoProviderTests
    {
        /// <summary>
        /// Builds a device provider from the shipped XML, or from an edited copy, with FDT version
        /// 1.2.1 by default. The cast fails if Create returns another provider type for these
        /// arguments.
        /// </summary>
        private static Fdt12xTypeInfoProvider Device(string xml = null, string fdtVersion = "1.2.1")
        {
            return (Fdt12xTypeInfoProvider) TypeInfoProvider.Create(DtmCategory.Device, "Acme.PressureDtm", xml ?? TestData.DeviceXml, FDTVersion.Parse(fdtVersion));
        }

        [Fact]
        public void Create_DescribesDeviceDtmFromItsXml()
        {
            var provider = Device();

            Assert.Equal("Pressure Transmitter", provider.Name);
            Assert.Equal("1.4", provider.Version);
            Assert.Equal("2024-03-15", provider.Date);
            Assert.Equal("ACME Instruments", provider.Vendor);
            Assert.Equal(new Guid("6F2A1C3E-0B4D-4E8A-9C21-5D7E8F901234"), provider.ID);
            Assert.Equal(DTMClassification.Device, provider.Classification);
            Assert.Equal(10, provider.IDVersion);
            Assert.Equal(FDTVersion.FdtVersion121, provider.SupportedFDTVersion);
            Assert.Equal(DtmCategory.Device, provider.DTMType);

            // The device XML declares one supported and one required protocol. Create splits them
            // into the two lists by category type, so each list holds exactly one entry.
            var supported = Assert.Single(provider.SupportedProtocols);
            Assert.Equal(TestData.HartId, supported.ProtocolId);
            Assert.Equal("HART", supported.ProtocolName);
            var required = Assert.Single(provider.RequiredProtocols);
            Assert.Equal("ACME Service Bus", required.ProtocolName);
            Assert.Equal(BusCategory.CategoryType.Gateway, required.CommunicationType);

            var help = Assert.Single(provider.HelpInfos);
            Assert.Equal("Device help", help.Label);
            Assert.Equal("file:///opt/acme/help/pt.chm", help.FileUrl);
            Assert.Equal("pt_main", help.Help);
            Assert.Equal("en-US", help.LCID);
            // A help entry with no parameters in the XML yields an empty string here, not null.
            Assert.Equal(string.Empty, help.Parameters);

            Assert.Equal(new Guid("9D8C7B6A-5E4F-4321-8765-43210FEDCBA9"), provider.CurrentDataSetFormat.Id);
            Assert.Equal(new Guid("1A2B3C4D-5E6F-4A1B-8C2D-3E4F5A6B7C8D"), Assert.Single(provider.SupportedDataSetFormats).Id);
            Assert.Equal(new[] { "Device.bmp" }, provider.DeviceBitmaps);

            // The two variants are checked in their XML order. The second has no order code, which
            // also comes back as an empty string rather than null.
            Assert.Equal(new[] { "HR", "LR" }, provider.Fdt12XDeviceTypeVariants.Select(a => a.Variant));
            Assert.Equal("Pressure Transmitter HR", provider.Fdt12XDeviceTypeVariants[0].VariantInfo);
            Assert.Equal("PT-100-HR", provider.Fdt12XDeviceTypeVariants[0].OrderCode);
            Assert.Equal(string.Empty, provider.Fdt12XDeviceTypeVariants[1].OrderCode);
        }

        [Fact]
        public void Create_DescribesCommunicationDtmFromItsXml()
        {
            // A communication DTM declared for FDT 1.2 and not 1.2.1, so nothing here depends on
            // the device defaults.
            var provider = (Fdt12xTypeInfoProvider) TypeInfoProvider.Create(DtmCategory.CommunicationDtm, "Acme.MuxDtm", TestData.CommunicationXml, FDTVersion.Parse("1.2"));

            Assert.Equal("HART Multiplexer", provider.Name);
            Assert.Equal(DTMClassification.Communication, provider.Classification);
            Assert.Equal("Channel.ico", provider.Icon);
            Assert.Equal(TestData.HartId, Assert.Single(provider.SupportedProtocols).ProtocolId);
            // The required protocol list is empty but not null, and the same holds for the variant
            // list below. The data set format properties, by contrast, stay null when the XML
            // declares none.
            Assert.Empty(provider.RequiredProtocols);
            Assert.Equal("http://localhost/help/mux.html", Assert.Single(provider.HelpInfos).FileUrl);
            Assert.Empty(provider.Fdt12XDeviceTypeVariants);
            Assert.Null(provider.CurrentDataSetFormat);
            Assert.Null(provider.SupportedDataSetFormats);
        }

        [Fact]
        public void BusProtocolInfos_CarryPhysicalLayersAndParentDtmCategory()
        {
            var infos = BusCategoryTransformer.GetBusProtocolInfos(TestData.DeviceXml);

            // The first bus category is Local with a single FSK physical layer. The second is the
            // Gateway category, whose only physical layer has no ID and reads back as Guid.Empty.
            Assert.Equal(2, infos.Length);
            var fsk = Assert.Single(infos[0].PhysicalLayers);
            Assert.Equal("FSK", fsk.Name);
            Assert.Equal(BusCategory.CategoryType.Local, infos[0].BusCategory.CommunicationType);
            Assert.Equal(Guid.Empty, Assert.Single(infos[1].PhysicalLayers).Id);
            Assert.Equal(BusCategory.CategoryType.Gateway, infos[1].BusCategory.CommunicationType);

            // A lone BusCategory fragment with a ParentDTM but no protocol name still parses, with
            // an empty ProtocolName.
            var local = BusCategoryTransformer.GetBusProtocolInfo("<BusCategory xmlns=\"http://www.fdt-jws.com/Fdt12/BusInformation\" ID=\"7C3E9A10-5B2D-4F6E-8A9B-0C1D2E3F4A5B\"><ParentDTM>Local</ParentDTM></BusCategory>", BusCategory.CategoryType.Local);
            Assert.Equal(string.Empty, local.BusCategory.ProtocolName);
        }

        [Fact]
        public void DeviceIcon_IsTheIconFileThatTheXmlNames()
        {
            var iconFile = TestData.IconFile("Device.ico");
            // Only the icon path in the XML is swapped for a real icon file written to a temporary
            // folder.
            var provider = Device(TestData.DeviceXml.Replace("\"Device.ico\"", "\"" + iconFile + "\""));

            Assert.Equal(iconFile, provider.Icon);
            Assert.NotNull(provider.DeviceIcon);
            // The unedited XML names a plain "Device.ico" that the test never creates, and
            // DeviceIcon is then null rather than throwing.
            Assert.Null(Device().DeviceIcon);
        }

        [Fact]
        public void UseDeviceTypeVariant_ReplacesTheTypeInformation()
        {
            var provider = Device();

            // Switching to the first variant takes over its name and ID. The variant list does not
            // survive the round trip, so the restored provider has no variants left.
            provider.UseDeviceTypeVariant(provider.Fdt12XDeviceTypeVariants[0]);
            var restored = TypeInfoProvider.Deserialize(provider.Serialize());

            Assert.Equal("Pressure Transmitter HR", restored.Name);
            // The variant's ID differs from the base type's ID, which ends in 1234.
            Assert.Equal(new Guid("6F2A1C3E-0B4D-4E8A-9C21-5D7E8F901235"), restored.ID);
            Assert.Empty(restored.Fdt12XDeviceTypeVariants);
            // A null variant is refused with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => provider.UseDeviceTypeVariant(null));
        }

        [Fact]
        public void Deserialize_RestoresStoredProviderThatComparesEqual()
        {
            var provider = Device();

            // The restored provider compares equal through ==. It keeps the XML and the ProgID,
            // which are all the state needed to rebuild it.
            var restored = TypeInfoProvider.Deserialize(provider.Serialize());

            Assert.IsType<Fdt12xTypeInfoProvider>(restored);
            Assert.True(restored == provider);
            Assert.Equal(provider.XmlDeviceTypeInfo, ((Fdt12xTypeInfoProvider) restored).XmlDeviceTypeInfo);
            Assert.Equal("Acme.PressureDtm", ((Fdt12xTypeInfoProvider) restored).DtmProgId);
        }

        [Fact]
        public void Deserialize_RefusesDataThatHoldsNoProvider()
        {
            // The data holds a valid serialized string but no provider, so Deserialize must reject
            // it with the resource message.
            var data = new StandardSerializer().Serialize("no provider");

            var ex = Assert.Throws<NotSupportedException>(() => TypeInfoProvider.Deserialize(data));
            Assert.Equal(SRR.TypeInfoProvider_InvalidData, ex.Message);
        }

        [Fact]
        public void CompareTo_IsEqualForTheSameXmlAndUnequalForAnotherVersion()
        {
            // Only the release attribute differs, changing "1.4" to "1.5", and that alone is
            // enough to make the providers unequal.
            var other = Device(TestData.DeviceXml.Replace("Release=\"1.4\"", "Release=\"1.5\""));

            Assert.Equal(0, Device().CompareTo(Device()));
            Assert.True(Device() == Device());
            Assert.True(Device() != other);
            Assert.NotEqual(0, Device().CompareTo(other));
            // Comparing with an object that is not a provider returns 1, so such objects sort
            // before providers.
            Assert.Equal(1, Device().CompareTo("not a provider"));
        }

        [Fact]
        public void Identifier_FollowsTheVersionSensitivity()
        {
            try
            {
                // For FDT 1.2.1 the identifier is the braced type ID followed by the release
                // "1.4". For FDT 1.2 it is built from the upper-cased vendor and name, then the
                // release, then a further part. Turning version sensitivity off drops only the
                // "1.4" in both forms.
                Assert.Equal("{6F2A1C3E-0B4D-4E8A-9C21-5D7E8F901234}1.4", Device().Identifier);
                Assert.Equal("ACME INSTRUMENTSPRESSURE TRANSMITTER1.47C3E9A10036D1498", Device(fdtVersion: "1.2").Identifier);
                TypeInfoProvider.VersionSensitiveForDeviceType = false;
                Assert.Equal("{6F2A1C3E-0B4D-4E8A-9C21-5D7E8F901234}", Device().Identifier);
                Assert.Equal("ACME INSTRUMENTSPRESSURE TRANSMITTER7C3E9A10036D1498", Device(fdtVersion: "1.2").Identifier);
            }
            finally
            {
                // The flag is static and shared by every provider, so it must be reset even when
                // an assertion fails.
                TypeInfoProvider.VersionSensitiveForDeviceType = true;
            }
        }

        [Fact]
        public void Create_RefusesBadArgumentsWithResourceMessages()
        {
            var version = FDTVersion.FdtVersion121;
            AssertMessage(MessagesResources.ArgumentNullExceptionInvalidProgId, Assert.Throws<ArgumentNullException>(() => TypeInfoProvider.Create(DtmCategory.Device, null, TestData.DeviceXml, version)));
            AssertMessage(MessagesResources.ArgumentExceptionInvalidProgId, Assert.Throws<ArgumentException>(() => TypeInfoProvider.Create(DtmCategory.Device, string.Empty, TestData.DeviceXml, version)));
            AssertMessage(MessagesResources.ArgumentNullExceptionInvalidDtmDeviceTypeInfoXmlFragment, Assert.Throws<ArgumentNullException>(() => TypeInfoProvider.Create(DtmCategory.Device, "Acme.PressureDtm", null, version)));
            AssertMessage(MessagesResources.ArgumentNullExceptionInvalidFdtVersionObject, Assert.Throws<ArgumentNullException>(() => TypeInfoProvider.Create(DtmCategory.Device, "Acme.PressureDtm", TestData.DeviceXml, null)));
            // XML that is not well formed, here an unclosed DTMDeviceType element, is rejected
            // with ArgumentException.
            AssertMessage(MessagesResources.ArgumentExceptionInvalidDeviceTypeInfoXml, Assert.Throws<ArgumentException>(() => TypeInfoProvider.Create(DtmCategory.Device, "Acme.PressureDtm", "<DTMDeviceTypes><DTMDeviceType></DTMDeviceTypes>", version)));
        }

        /// <summary>
        /// Argument exceptions can append the parameter name to the message, so only the prefix is
        /// compared. The empty-resource guard stops StartsWith from passing trivially on an empty
        /// string.
        /// </summary>
        private static void AssertMessage(string resource, Exception ex)
        {
            Assert.False(string.IsNullOrEmpty(resource));
            Assert.StartsWith(resource, ex.Message);
        }
    }
}
