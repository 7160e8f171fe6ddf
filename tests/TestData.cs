using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Tests
{
    /// <summary>
    /// Test data: the shipped device type XML files, and data as version 3.2.0 stored it.
    /// </summary>
    internal static class TestData
    {
        public static readonly Guid HartId = new Guid("036D1498-387B-11D4-86E1-00E0987270B9");

        /// <summary>
        /// Read from disk on each access, so tests can Replace parts of it without affecting each
        /// other.
        /// </summary>
        public static string DeviceXml => Read("DeviceDtm.xml");

        public static string CommunicationXml => Read("CommunicationDtm.xml");

        /// <summary>
        /// Wraps content JSON in the envelope that the StandardSerializer of version 3.2.0 wrote without a hash calculator.
        /// </summary>
        public static byte[] Stored(Type sourceType, string contentJson, params Type[] knownTypes)
        {
            // Each known type name becomes a JSON string, and the names are joined by commas.
            var known = string.Join(",", knownTypes.Select(a => Json(a.AssemblyQualifiedName)));
            var content = Convert.ToBase64String(Encoding.UTF8.GetBytes(contentJson));
            // "A" names the source type, and "c" carries the content as base64 of its UTF-8 JSON.
            // "h" is left blank since no hash was written, and "k" lists the known types.
            return Encoding.UTF8.GetBytes("{\"A\":" + Json(sourceType.AssemblyQualifiedName) + ",\"c\":\"" + content + "\",\"h\":\"\",\"k\":[" + known + "]}");
        }

        /// <summary>
        /// Writes a value as its data contract JSON.
        /// </summary>
        public static string Json<T>(T value, params Type[] knownTypes)
        {
            using (var ms = new MemoryStream())
            {
                // Known types are needed when the runtime type of the value differs from T.
                new DataContractJsonSerializer(typeof(T), knownTypes).WriteObject(ms, value);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Writes an icon file to a new temporary folder.
        /// </summary>
        public static string IconFile(string name)
        {
            // A fresh GUID folder keeps the given file name while avoiding clashes between runs.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = File.Create(path))
                SystemIcons.Application.Save(file);
            return path;
        }

        private static string Read(string name)
        {
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name));
        }
    }
}
