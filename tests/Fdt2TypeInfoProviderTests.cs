/*
 * Tests for the provider built from an FDT 2 TypeInfo object instead of XML. The Fill and Device
 * helpers build a type info with fixed values: two bus categories (one supported, one required), a
 * used and a read-supported data set format, and one help document plus one manual. The tests
 * check that these reach the provider's common properties and that classifications come from the
 * subtype. They also check that Serialize is refused while data stored in the earlier JSON
 * envelope still deserializes, both alone and inside DtmEngineeringData. Finally they check that
 * comparison orders by type ID before the other values.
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
    public class Fdt2TypeInfoProviderTests
    {
        private static readonly Guid ProfinetId = new Guid("5B2D7C3E-9A10-4F6E-8A9B-0C1D2E3F4A5B");
        private static readonly Guid UsedFormat = new Guid("9D8C7B6A-5E4F-4321-8765-43210FEDCBA9");
        private static readonly Guid ReadFormat = new Guid("1A2B3C4D-5E6F-4A1B-8C2D-3E4F5A6B7C8D");
        private static readonly Guid Classification = new Guid("C0FFEE00-0000-4000-8000-000000000001");

        /// <summary>
        /// Sets the fields shared by every TypeInfo subtype and returns the same instance, so
        /// callers keep the subtype for their own additions.
        /// </summary>
        private static T Fill<T>(T typeInfo, Guid id, string name = "Flow Meter") where T : TypeInfo
        {
            typeInfo.Id = id;
            typeInfo.ProductName = name;
            typeInfo.ProductRevision = "3.1";
            typeInfo.ProductManufacturerName = "ACME Instruments";
            typeInfo.Date = "2025-01-20";
            typeInfo.DtmCategory = DtmCategory.Device;
            typeInfo.BusCategories = new FdtList<BusCategory>
            {
                new BusCategory(TestData.HartId, "HART", BusCategory.CategoryType.Supported),
                new BusCategory(ProfinetId, "PROFINET", BusCategory.CategoryType.Required),
            };
            // The used format becomes CurrentDataSetFormat, and the read-supported list becomes
            // SupportedDataSetFormats.
            typeInfo.DatasetFormats = new DatasetFormats { Used = new DatasetFormat(UsedFormat), ReadSupported = new FdtList<DatasetFormat> { new DatasetFormat(ReadFormat) } };
            // Only the Help-classified document becomes a HelpInfo. The manual is dropped, which
            // is why the tests expect a single help entry.
            typeInfo.Documents = new FdtList<Document>
            {
                new Document { Classification = Document.DocumentClassification.Help, Label = "Flow help", PathOrUrl = new Uri("file:///opt/acme/help/flow.chm"), Help = "flow_main", Language = "de-DE" },
                new Document { Classification = Document.DocumentClassification.Manual, Label = "Manual", PathOrUrl = new Uri("file:///opt/acme/help/flow.pdf") },
            };
            return typeInfo;
        }

        /// <summary>
        /// Device type infos carry DeviceClassifications, which the provider exposes as
        /// Classifications.
        /// </summary>
        private static DeviceTypeInfo Device(Guid id, string name = "Flow Meter")
        {
            var typeInfo = Fill(new DeviceTypeInfo(), id, name);
            typeInfo.DeviceClassifications = new FdtList<DeviceClassification> { new DeviceClassification(Classification) };
            return typeInfo;
        }

        [Fact]
        public void Create_DescribesFdt2DtmFromItsTypeInfo()
        {
            var id = Guid.NewGuid();

            var provider = TypeInfoProvider.Create(Device(id));

            Assert.IsType<Fdt2TypeInfoProvider>(provider);
            Assert.Equal("Flow Meter", provider.Name);
            Assert.Equal("3.1", provider.Version);
            Assert.Equal("ACME Instruments", provider.Vendor);
            Assert.Equal(id, provider.ID);
            Assert.Equal("2025-01-20", provider.Date);
            Assert.Equal(DtmCategory.Device, provider.DTMType);
            Assert.Equal(FDTVersion.FdtVersion2, provider.SupportedFDTVersion);
            Assert.Equal(Classification, Assert.Single(provider.Classifications).Id);
            Assert.Equal(TestData.HartId, Assert.Single(provider.SupportedProtocols).ProtocolId);
            Assert.Equal(ProfinetId, Assert.Single(provider.RequiredProtocols).ProtocolId);
            var help = Assert.Single(provider.HelpInfos);
            Assert.Equal("Flow help", help.Label);
            Assert.Equal("file:///opt/acme/help/flow.chm", help.FileUrl);
            Assert.Equal("flow_main", help.Help);
            Assert.Equal("de-DE", help.LCID);
            Assert.Equal(UsedFormat, provider.CurrentDataSetFormat.Id);
            Assert.Equal(ReadFormat, Assert.Single(provider.SupportedDataSetFormats).Id);
        }

        [Fact]
        public void Create_TakesClassificationsByTheKindOfTypeInfo()
        {
            // Module type infos keep their classifications in ModuleClassifications, and the
            // provider reads them from there.
            var module = Fill(new ModuleTypeInfo(), Guid.NewGuid());
            module.ModuleClassifications = new FdtList<DeviceClassification> { new DeviceClassification(Classification) };

            Assert.Equal(Classification, Assert.Single(TypeInfoProvider.Create(module).Classifications).Id);
            // A plain TypeInfo has no classification list, so Classifications stays null rather
            // than empty.
            Assert.Null(TypeInfoProvider.Create(Fill(new TypeInfo(), Guid.NewGuid())).Classifications);
        }

        [Fact]
        public void CreateAndSerialize_AreRefusedWithTheirMessages()
        {
            var ex = Assert.Throws<ArgumentNullException>(() => TypeInfoProvider.Create((TypeInfo) null));
            Assert.Contains(SRR.TypeInfoProvider_TypeInfoIsNull, ex.Message);

            // An FDT 2 provider can be created but not serialized, and the attempt throws
            // InvalidOperationException carrying the FDT 2 resource message.
            var serialize = Assert.Throws<InvalidOperationException>(() => TypeInfoProvider.Create(Device(Guid.NewGuid())).Serialize());
            Assert.False(string.IsNullOrEmpty(MessagesResources.NotSupportedExceptionSerializeTypeInfoProviderFdt2));
            Assert.Equal(MessagesResources.NotSupportedExceptionSerializeTypeInfoProviderFdt2, serialize.Message);
            Assert.Throws<ArgumentNullException>(() => HelpInfo.GetHelpInfos((TypeInfo) null));
        }

        [Fact]
        public void Deserialize_RestoresStoredFdt2Data()
        {
            var id = Guid.NewGuid();
            // Data as it was stored for an FDT 2 provider. The engineering data JSON then embeds
            // those bytes base64-encoded under the "d" member of "dti", with an empty "odti" and
            // empty lists elsewhere.
            var stored = Stored(Device(id));
            var dtmJson = "{\"di\":\"dtm-2\",\"ba1\":[],\"dti\":{\"d\":\"" + Convert.ToBase64String(stored) + "\"},\"odti\":{\"d\":\"\"},\"ctm\":[],\"ap\":[],\"bixn\":[]}";

            var provider = Assert.IsType<Fdt2TypeInfoProvider>(TypeInfoProvider.Deserialize(stored));
            var dtm = DtmEngineeringData.Deserialize(TestData.Stored(typeof(DtmEngineeringData), dtmJson));

            Assert.Equal("Flow Meter", provider.Name);
            Assert.Equal(Classification, Assert.Single(provider.Classifications).Id);
            Assert.Equal(FDTVersion.FdtVersion2, provider.SupportedFDTVersion);
            // The restored provider equals one created fresh from a type info with the same ID and
            // values.
            Assert.True(provider == TypeInfoProvider.Create(Device(id)));
            Assert.Equal(id, Assert.IsType<Fdt2TypeInfoProvider>(dtm.DeviceTypeInfo).ID);
            // The stored engineering data had an empty "ba1" list, and BusAddressesFdt2 comes back
            // empty.
            Assert.Empty(dtm.BusAddressesFdt2);
        }

        [Fact]
        public void CompareTo_ComparesTypeInfoIdsFirstThenTheCommonValues()
        {
            var low = new Guid("00000000-0000-0000-0000-000000000001");
            var high = new Guid("00000000-0000-0000-0000-000000000002");

            // Comparison looks at the type ID first. Low against high is negative even when the
            // names would order the other way, "Z" against "A". Only with equal IDs do the names
            // decide, and "Z" then sorts after "A".
            Assert.True(TypeInfoProvider.Create(Device(low)).CompareTo(TypeInfoProvider.Create(Device(high))) < 0);
            Assert.True(TypeInfoProvider.Create(Device(low, "Z")).CompareTo(TypeInfoProvider.Create(Device(high, "A"))) < 0);
            Assert.True(TypeInfoProvider.Create(Device(low, "Z")).CompareTo(TypeInfoProvider.Create(Device(low, "A"))) > 0);
            Assert.Equal(0, TypeInfoProvider.Create(Device(low)).CompareTo(TypeInfoProvider.Create(Device(low))));
        }

        private static byte[] Stored(TypeInfo typeInfo)
        {
            // The stored data type is a non-public nested class, so it is looked up by name
            // through reflection.
            var dataType = typeof(Fdt2TypeInfoProvider).GetNestedTypes(System.Reflection.BindingFlags.NonPublic).Single(a => a.Name == "TypeInfoProviderFdt2Data");
            // Content JSON with a null "i", the type info written as data contract JSON with
            // DeviceTypeInfo as a known type, and the version string "2.0".
            var json = "{\"i\":null,\"t\":" + TestData.Json(typeInfo, typeof(DeviceTypeInfo)) + ",\"v\":\"2.0\"}";
            return TestData.Stored(dataType, json, typeof(DeviceTypeInfo));
        }
    }
}
