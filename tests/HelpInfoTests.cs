/*
 * Tests for HelpInfo, which reads Help documentation entries from DTM XML and opens the referenced
 * file when its event handler runs. One test writes a shell script that creates a marker file,
 * points a help entry at it, and waits for the marker to appear. The other checks which reference
 * forms are read and which entries are skipped.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Fdt.Dtm;
using OEMFDTContainer.Runtime.Persistence.Version320.Internal;
using Xunit;

namespace OEMFDTContainer.Runtime.Persistence.Version320.Tests
{
    public class HelpInfoTests
    {
        private static string Documentation(string label, string reference)
        {
            // Wraps one Help documentation element, with the given label and reference child, in
            // the BusInformation namespace.
            return "<DTMInfo xmlns=\"http://www.fdt-jws.com/Fdt12/BusInformation\"><Documentation Classification=\"Help\" Label=\"" + label + "\">" + reference + "</Documentation></DTMInfo>";
        }

        [Fact]
        public void Run_OpensTheHelpFile()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var script = Path.Combine(folder, "help.sh");
            var marker = Path.Combine(folder, "opened");
            File.WriteAllText(script, "#!/bin/sh\ntouch '" + marker + "'\n");
            // The script must be executable for HandleEvent to run it, and chmod is waited for so
            // the file is ready first.
            Process.Start("chmod", "+x " + script).WaitForExit();
            var help = Assert.Single(HelpInfo.GetHelpInfos(Documentation("Help", "<Url uri=\"" + script + "\"/>"), DtmCategory.Device));

            help.HandleEvent(this, EventArgs.Empty);

            // The helper process runs asynchronously, so the test polls for the marker for up to
            // 100 × 50 ms, about five seconds.
            for (var i = 0; i < 100 && !File.Exists(marker); i++)
                Thread.Sleep(50);
            Assert.True(File.Exists(marker));
        }

        [Fact]
        public void GetHelpInfos_ReadsEveryReferenceFormAndSkipsIncompleteEntries()
        {
            // Three entries: one referenced by HRef, one with an empty label, and one with no
            // reference at all. Only the first is complete, so only it is returned.
            var xml = "<DTMDeviceTypeInfo>" + Documentation("By HRef", "<HRef uri=\"help/a.html\"/>") + Documentation("", "<Url uri=\"help/b.html\"/>") + Documentation("No path", string.Empty) + "</DTMDeviceTypeInfo>";

            var help = Assert.Single(HelpInfo.GetHelpInfos(xml, DtmCategory.CommunicationDtm));

            Assert.Equal("By HRef", help.Label);
            Assert.Equal("help/a.html", help.FileUrl);
            // ToString returns the label.
            Assert.Equal("By HRef", help.ToString());
        }
    }
}
