/*
 * Tests for StandardSerializer's envelope of content, hash and known types, and for
 * SimpleSerializer. With a HashCalculator, content altered after writing raises
 * DataCorruptionException, while a serializer without one reads the same data unchecked. Recorded
 * known types are resolved through the supplied ITypeResolver. TryDeserialize returns null for
 * content of another type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Fdt;
using Fdt.Dtm;
using OEMFDTContainer.Runtime.Exceptions;
using OEMFDTContainer.Runtime.Persistence.Version320.Internal;
using OEMFDTContainer.Runtime.Persistence.Version320.TypeInfoProviders;
using Xunit;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Tests
{
    public class SerializerTests
    {
        /// <summary>
        /// The envelope stores the content as base64 of its JSON. Swapping the base64 of
        /// "\"intact\"" for that of "\"altered\"" changes the content while leaving the stored hash
        /// untouched.
        /// </summary>
        private static byte[] Altered(byte[] data)
        {
            var intact = Convert.ToBase64String(Encoding.UTF8.GetBytes("\"intact\""));
            var altered = Convert.ToBase64String(Encoding.UTF8.GetBytes("\"altered\""));
            return Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(data).Replace(intact, altered));
        }

        [Fact]
        public void StandardSerializer_ReadsBackIntactDataWithItsHashChecked()
        {
            var data = new StandardSerializer(new HashCalculator()).Serialize("intact");

            Assert.Equal("intact", new StandardSerializer(new HashCalculator()).Deserialize<string>(data));
        }

        [Fact]
        public void StandardSerializer_RaisesDataCorruptionForAlteredContent()
        {
            var altered = Altered(new StandardSerializer(new HashCalculator()).Serialize("intact"));

            var ex = Assert.Throws<DataCorruptionException>(() => new StandardSerializer(new HashCalculator()).Deserialize<string>(altered));
            Assert.Contains(typeof(string).FullName, ex.Message);
            // Without a hash calculator no check is made, and the altered value reads back as is.
            Assert.Equal("altered", new StandardSerializer().Deserialize<string>(altered));
        }

        [Fact]
        public void StandardSerializer_ResolvesRecordedKnownTypesThroughTheTypeResolver()
        {
            var resolver = new RecordingTypeResolver();
            var data = new StandardSerializer().Serialize<TypeInfo>(new DeviceTypeInfo { ProductName = "Flow Meter" }, new[] { typeof(DeviceTypeInfo) });

            var typeInfo = new StandardSerializer().Deserialize<TypeInfo>(data, resolver);

            Assert.Equal("Flow Meter", Assert.IsType<DeviceTypeInfo>(typeInfo).ProductName);
            // The resolver is called once, with the assembly-qualified name of the single known
            // type written with the data.
            Assert.Equal(new[] { typeof(DeviceTypeInfo).AssemblyQualifiedName }, resolver.Names);
            // This envelope lists Version as a known type for string content, and Deserialize
            // raises DataCorruptionException for it.
            Assert.Throws<DataCorruptionException>(() => new StandardSerializer().Deserialize<string>(TestData.Stored(typeof(string), "\"x\"", typeof(Version))));
        }

        [Fact]
        public void TryDeserialize_TakesDerivedValuesAndRefusesOtherTypes()
        {
            var serializer = new StandardSerializer();
            var id = Guid.NewGuid();
            var data = serializer.Serialize<FdtDatatype<DeviceClassification>>(new DeviceClassification(id), new[] { typeof(DeviceClassification) });
            var fdt1Data = TypeInfoProvider.Create(DtmCategory.Device, "Acme.PressureDtm", TestData.DeviceXml, FDTVersion.FdtVersion121).Serialize();

            Assert.Equal(id, Assert.IsType<DeviceClassification>(serializer.TryDeserialize<FdtDatatype<DeviceClassification>>(data, null)).Id);
            // Data from an FDT 1.2.x provider holds no TypeInfo, so TryDeserialize returns null
            // instead of throwing.
            Assert.Null(serializer.TryDeserialize<TypeInfo>(fdt1Data, null));
        }

        [Fact]
        public void SimpleSerializer_ReadsBackWhatItWrote()
        {
            var serializer = new SimpleSerializer();

            var data = serializer.Serialize(new List<string> { "a", "b" });

            Assert.Equal(new[] { "a", "b" }, serializer.Deserialize<List<string>>(data));
        }

        private class RecordingTypeResolver : ITypeResolver
        {
            public List<string> Names { get; } = new List<string>();

            /// <summary>
            /// Records every requested name before resolving it, and throws if the type cannot be
            /// found.
            /// </summary>
            public Type GetType(string typeName)
            {
                Names.Add(typeName);
                return Type.GetType(typeName, true);
            }
        }
    }
}
