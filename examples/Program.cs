/*
 * Reads the one device type XML file named on the command line and builds a type info provider for
 * it as an FDT 1.2.1 device DTM. It prints the provider's name, vendor, version, ID, protocols,
 * help documents and whether it has a device icon. It then serializes and deserializes the
 * provider and reports whether the result compares equal with ==.
 */
using System;
using System.IO;
using System.Linq;
using Fdt.Dtm;
using OEMFDTContainer.Runtime.Persistence.Version320.Internal;
using OEMFDTContainer.Runtime.Persistence.Version320.TypeInfoProviders;

namespace DeviceTypeDescription
{
    /// <summary>
    /// Describes the device DTM of an FDT 1.2.1 device type XML file, then stores and restores that description.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: DeviceTypeDescription.exe DEVICE-TYPE-XML-FILE");
                // Exit code 2 marks wrong usage, set apart from 0 on success.
                return 2;
            }

            // The file name without its extension serves as the ProgID; for example,
            // "dtms/MyDevice.xml" gives "MyDevice".
            var progId = Path.GetFileNameWithoutExtension(args[0]);
            var provider = TypeInfoProvider.Create(DtmCategory.Device, progId, File.ReadAllText(args[0]), FDTVersion.FdtVersion121);

            Console.WriteLine("Name:                " + provider.Name);
            Console.WriteLine("Vendor:              " + provider.Vendor);
            Console.WriteLine("Version:             " + provider.Version);
            Console.WriteLine("ID:                  " + provider.ID);
            // Each protocol prints as its name then its ID, joined by commas; an empty list leaves
            // only the label.
            Console.WriteLine("Supported protocols: " + string.Join(", ", provider.SupportedProtocols.Select(a => a.ProtocolName + " " + a.ProtocolId)));
            Console.WriteLine("Required protocols:  " + string.Join(", ", provider.RequiredProtocols.Select(a => a.ProtocolName + " " + a.ProtocolId)));
            foreach (var help in provider.HelpInfos)
                Console.WriteLine("Help document:       " + help.Label + " (" + help.FileUrl + ")");
            Console.WriteLine("Device icon found:   " + (provider.DeviceIcon != null ? "yes" : "no"));

            var restored = TypeInfoProvider.Deserialize(provider.Serialize());
            Console.WriteLine("Restored equal:      " + (restored == provider ? "yes" : "no"));
            return 0;
        }
    }
}
