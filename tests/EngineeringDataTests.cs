/*
 * Tests the engineering-data classes by deserializing short-key JSON that TestData.Stored wraps
 * for each type, and then checking what each one reads, how it changes and what it refuses. The
 * three helpers build a fresh project, device type provider and DTM record for every call, so no
 * test sees another test's changes. The DTM record's JSON embeds the other two kinds of data as
 * Base64: a serialized address list and a serialized type provider. Later tests change a DTM by
 * setting its DeviceTypeInfo, bus address and bus information members, and check what those
 * changes leave behind.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.Network;
using OEMFDTContainer.Runtime.Persistence.Version320.Internal;
using OEMFDTContainer.Runtime.Persistence.Version320.Resources;
using OEMFDTContainer.Runtime.Persistence.Version320.TypeInfoProviders;
using Xunit;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Tests
{
    public class EngineeringDataTests
    {
        private static ProjectEngineeringData Project()
        {
            // The icon passes through JSON under "i" with its name under "k", and "rn" gives the
            // root nodes, in the order that RootNodes later reports.
            var json = "{\"di\":[{\"i\":" + TestData.Json(new IconData(SystemIcons.Application)) + ",\"k\":\"pressure\"}],\"rn\":[\"root-1\",\"root-2\"]}";
            return ProjectEngineeringData.Deserialize(TestData.Stored(typeof(ProjectEngineeringData), json));
        }

        private static TypeInfoProvider Device()
        {
            return TypeInfoProvider.Create(DtmCategory.Device, "Acme.PressureDtm", TestData.DeviceXml, FDTVersion.FdtVersion121);
        }

        private static DtmEngineeringData Dtm()
        {
            // The list holds one real address and a null; the test for every stored member expects
            // exactly one Fdt2 address, with the value "7".
            var addresses = new TrackingChangeList<AddressInfo> { new AddressInfo { Address = "7" }, null };
            // "odti" carries an empty "d", yet OriginalDeviceTypeInfo is expected to be the same
            // instance as DeviceTypeInfo. The two GUIDs under "ctm" are expected to become a
            // single key and value pair in ChildTagMap.
            var json = "{\"di\":\"dtm-1\",\"pt\":\"<Tag/>\",\"ba1\":[{\"x\":\"<BusInformation/>\",\"s\":\"3\",\"b\":true}]," +
                       "\"ba2\":\"" + Convert.ToBase64String(new StandardSerializer().Serialize(addresses)) + "\"," +
                       "\"dti\":{\"d\":\"" + Convert.ToBase64String(Device().Serialize()) + "\"},\"odti\":{\"d\":\"\"}," +
                       "\"ctm\":[\"11111111-1111-1111-1111-111111111111\",\"22222222-2222-2222-2222-222222222222\"]," +
                       "\"ap\":[" + TestData.Json(new BusCategory(TestData.HartId, "HART", BusCategory.CategoryType.Supported)) + "],\"bixn\":[\"<BusInformation/>\"]}";
            return DtmEngineeringData.Deserialize(TestData.Stored(typeof(DtmEngineeringData), json));
        }

        [Fact]
        public void Project_Deserialize_ReadsRootNodesAndDeviceIcons()
        {
            var project = Project();

            Assert.Equal(new[] { "root-1", "root-2" }, project.RootNodes);
            // Only the width is compared, because the icon read back from JSON is a new object
            // rather than SystemIcons.Application.
            Assert.Equal(SystemIcons.Application.Width, project.GetDeviceIconByName("pressure").Width);
            Assert.Null(project.GetDeviceIconByName("unknown"));
            Assert.Equal(new[] { "pressure" }, project.CloneDeviceIcons().Keys);
        }

        [Fact]
        public void Project_AddDeviceIcon_AddsOnlyNewNamesAndRefusesBadArguments()
        {
            var project = Project();

            // "pressure" already exists from Project(), so this call returns false; "flow" is new,
            // and its icon is kept as the same instance.
            Assert.False(project.AddDeviceIcon("pressure", SystemIcons.Error));
            Assert.True(project.AddDeviceIcon("flow", SystemIcons.Error));
            Assert.Same(SystemIcons.Error, project.GetDeviceIconByName("flow"));
            var ex = Assert.Throws<ArgumentException>(() => project.AddDeviceIcon(string.Empty, SystemIcons.Error));
            // StartsWith is used because ArgumentException adds the parameter name after the
            // message.
            Assert.StartsWith(MessagesResources.ParameterCouldNotBeEmpty, ex.Message);
            Assert.Throws<ArgumentNullException>(() => project.AddDeviceIcon(null, SystemIcons.Error));
            Assert.Throws<ArgumentNullException>(() => project.AddDeviceIcon("level", null));
        }

        [Fact]
        public void Project_SetData_ReplacesIconsAndRootNodes()
        {
            var project = Project();

            // SetData replaces the data instead of merging it, so "pressure" and both of the old
            // root nodes are gone afterwards.
            project.SetData(new SortedList { { "level", SystemIcons.Error } }, new[] { "root-3" });

            Assert.Equal(new[] { "level" }, project.CloneDeviceIcons().Keys);
            Assert.Equal(new[] { "root-3" }, project.RootNodes);
        }

        [Fact]
        public void Serialize_IsRefusedWithTheResourceMessage()
        {
            // Checking that the message isn't empty first keeps the two equality checks below from
            // passing when both messages are blank.
            Assert.False(string.IsNullOrEmpty(MessagesResources.ProjectEngineeringFormatNotSupported));
            Assert.Equal(MessagesResources.ProjectEngineeringFormatNotSupported, Assert.Throws<InvalidOperationException>(() => Project().Serialize()).Message);
            Assert.Equal(MessagesResources.ProjectEngineeringFormatNotSupported, Assert.Throws<InvalidOperationException>(() => new TopologyNodeEngineeringData().Serialize()).Message);
        }

        [Fact]
        public void TopologyNode_Deserialize_ReadsEveryStoredMember()
        {
            // "tnt" 1 is expected to read as CommChannelNode; the list of channel IDs and the list
            // of channel labels pair up by position.
            var json = "{\"tnt\":1,\"ni\":\"node-1\",\"cns\":[\"child-1\"],\"pns\":[\"parent-1\"],\"cis\":[\"ch-1\",\"ch-2\"],\"cls\":[\"Channel 1\",\"Channel 2\"]," +
                       "\"ci\":\"ch-1\",\"cc\":\"Channel 1\",\"sp\":[" + TestData.Json(new BusCategory(TestData.HartId, "HART", BusCategory.CategoryType.Supported)) + "]}";

            var node = TopologyNodeEngineeringData.Deserialize(TestData.Stored(typeof(TopologyNodeEngineeringData), json));

            Assert.Equal("node-1", node.NodeId);
            Assert.Equal(TopologyNodeType.CommChannelNode, node.Type);
            Assert.Equal(new[] { "child-1" }, node.ChildNodes);
            Assert.Equal(new[] { "parent-1" }, node.ParentNodes);
            Assert.Equal(new[] { "ch-1", "ch-2" }, node.ChannelIDs);
            Assert.Equal(new[] { "Channel 1", "Channel 2" }, node.ChannelLabels);
            Assert.Equal("ch-1", node.ChannelId);
            Assert.Equal("Channel 1", node.ChannelCaption);
            var protocol = Assert.Single(node.SupportedProtocols);
            Assert.Equal(TestData.HartId, protocol.ProtocolId);
            Assert.Equal("HART", protocol.ProtocolName);
        }

        [Fact]
        public void Dtm_Deserialize_ReadsEveryStoredMember()
        {
            var dtm = Dtm();

            Assert.Equal("dtm-1", dtm.DtmId);
            Assert.Equal("<Tag/>", dtm.XmlParameterTag);
            var address = Assert.Single(dtm.BusAddressesFdt1);
            Assert.Equal("<BusInformation/>", address.BusInformationXml);
            Assert.Equal("3", address.BusAddressString);
            Assert.True(address.IsActiveBusAddress);
            Assert.Equal("7", Assert.Single(dtm.BusAddressesFdt2).Address);
            Assert.IsType<Fdt12xTypeInfoProvider>(dtm.DeviceTypeInfo);
            // The provider is compared with == rather than by reference, because deserialization
            // rebuilds it from the serialized bytes.
            Assert.True(dtm.DeviceTypeInfo == Device());
            Assert.Same(dtm.DeviceTypeInfo, dtm.OriginalDeviceTypeInfo);
            Assert.Equal(DtmCategory.Device, dtm.DtmCategory);
            Assert.Equal(FDTVersion.FdtVersion121, dtm.FdtVersion);
            var map = Assert.Single(dtm.ChildTagMap);
            Assert.Equal(new Guid("11111111-1111-1111-1111-111111111111"), map.Key);
            Assert.Equal(new Guid("22222222-2222-2222-2222-222222222222"), map.Value);
            Assert.Equal("HART", Assert.Single(dtm.ActiveProtocols).ProtocolName);
            Assert.Equal(new[] { "<BusInformation/>" }, dtm.Fdt1BusInformationXmlNodes);
        }

        [Fact]
        public void Dtm_BusAddressesFdt2_ReportsChanges()
        {
            var changes = 0;
            // The cast needs the property to return the TrackingChangeList itself, so that Changed
            // can be subscribed to.
            var addresses = (TrackingChangeList<AddressInfo>) Dtm().BusAddressesFdt2;
            addresses.Changed += () => changes++;

            addresses.Add(new AddressInfo { Address = "8" });
            addresses.RemoveAt(0);
            // The list goes from [7, 8] after Add, to [8] after RemoveAt(0), to [9] after the item
            // "8" is replaced. Each of the three calls raises Changed once, so the count is 3.
            addresses.ReplaceOrAddItem(a => a.Address == "8", new AddressInfo { Address = "9" });

            Assert.Equal(3, changes);
            Assert.Equal("9", Assert.Single(addresses).Address);
        }

        [Fact]
        public void Dtm_Fdt1BusInformationXmlNodesSetter_TakesASequenceDerivedFromTheNodes()
        {
            var dtm = Dtm();

            // The new value is a lazy Concat over the getter's own result, so the setter receives
            // a sequence that still reads the nodes it is about to replace.
            dtm.Fdt1BusInformationXmlNodes = dtm.Fdt1BusInformationXmlNodes.Concat(new[] { "<Added/>" });

            Assert.Equal(new[] { "<BusInformation/>", "<Added/>" }, dtm.Fdt1BusInformationXmlNodes);
        }

        [Fact]
        public void Dtm_DeviceTypeInfoSetter_KeepsTheOriginal()
        {
            var dtm = Dtm();
            var original = dtm.DeviceTypeInfo;
            var communication = TypeInfoProvider.Create(DtmCategory.CommunicationDtm, "Acme.MuxDtm", TestData.CommunicationXml, FDTVersion.Parse("1.2"));
            // Changing Release to 1.5 keeps this provider apart from the original, which was built
            // from the unchanged XML.
            var device = TypeInfoProvider.Create(DtmCategory.Device, "Acme.PressureDtm", TestData.DeviceXml.Replace("Release=\"1.4\"", "Release=\"1.5\""), FDTVersion.FdtVersion121);

            // Two settings in a row show that the provider from deserialization stays in
            // OriginalDeviceTypeInfo, while DtmCategory follows the last provider set.
            dtm.DeviceTypeInfo = communication;
            dtm.DeviceTypeInfo = device;

            Assert.Same(device, dtm.DeviceTypeInfo);
            Assert.Same(original, dtm.OriginalDeviceTypeInfo);
            Assert.Equal(DtmCategory.Device, dtm.DtmCategory);
        }
    }
}
