/*
 * Runs the loader services of the system device against a host that TestHost.Build creates anew in
 * each test, so no state carries from one test to the next. Each test calls
 * ExecuteSynchronousDeviceService by name. It then checks the reply and the side effects in the
 * drive device's DeviceParameters model, the Temp or Current topology attributes, the CurrentUC
 * use case and the dialogs the function manager records. Export tests read what the host already
 * holds. Import and configure tests feed in DeviceStructure values built by Structure, or a loader
 * file that an export produced. The private helpers only shorten attribute lookups and install a
 * service that refuses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using DD.SysDev.System;
using HostStandIn;
using ParametersManager.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Model;
using Xunit;

namespace ATV32SystemServices.Tests
{
    public class LoaderTests
    {
        /// <summary>
        /// Each attribute path prefix ends in "ATB#", so a test appends the attribute name, as in
        /// Temp + "Drive_PN0". The tests read LoaderSetTopology's results under Temp and
        /// ImportLoaderData's results under Current.
        /// </summary>
        private const string Temp = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#";
        private const string Current = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification|ATB#";
        /// <summary>
        /// Use-case attribute in the extra-data parameters manager, read through Extra. Tests first
        /// set it to "EditAction", which lets them see it switched during a call and restored
        /// afterwards.
        /// </summary>
        private const string CurrentUC = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#CurrentUC";

        /// <summary>The drive device's compatibility words of the DeviceParameters model, as hex.</summary>
        private const string ModelCompatibility = "00030008000200010000415456333200002000000000000000000009000100050000000000000000";

        [Fact]
        public void LoaderGetProtocolIdAnswersIoc()
        {
            object[] reply = TestHost.Build().SystemDevice.ExecuteSynchronousDeviceService("LoaderGetProtocolID");

            // The reply is a one-element array holding the protocol id, the same "IOC" that
            // ExportLoaderData writes as ProtocolID.
            Assert.Equal(new object[] { "IOC" }, reply);
        }

        [Fact]
        public void GetCompatibilityDataGivesTheDriveDeviceWordsAsHex()
        {
            // The whole compatibility data comes back as a single hex string, four hex digits per
            // word, the same way ModelCompatibility is written.
            Assert.Equal(new object[] { ModelCompatibility }, TestHost.Build().SystemDevice.ExecuteSynchronousDeviceService("GetCompatibilityData"));
        }

        [Fact]
        public void GetDataToExportGivesTheConfigurationFilesOfTheDriveDevice()
        {
            // GetDataToExport answers with one DeviceStructure per device; the sample host holds
            // only the drive device, so Single fails if another one appears.
            DeviceStructure device = (DeviceStructure)TestHost.Build().SystemDevice.ExecuteSynchronousDeviceService("GetDataToExport").Single();

            // DeviceID, Slot and CompatibilityData all come back as strings, and the slot is "0".
            Assert.Equal(new[] { "030802", "0", ModelCompatibility }, new[] { device.DeviceID, device.Slot, device.CompatibilityData });
            // Each file's bytes come back as upper-case hex, so bytes 1 to 8 become
            // "0102030405060708". The dictionary keys are bare file names with no version.
            Assert.Equal(new Dictionary<string, string> { { "Configuration.cfg", "0102030405060708" }, { "UserMenu.cfg", "A1A2A3A4" } }, device.Configuration.Single().ConfigFiles);
        }

        [Fact]
        public void GetDataToExportLeavesOutAFileStoredUnderNoVersion()
        {
            Host host = TestHost.Build();
            // FilesList names the files to export. Adding File3 lists Missing.cfg, a name that has
            // no content stored in the model under any version.
            Element files = (Element)host.DriveDevice.ParametersManager.GetElement("MDL#DeviceParameters|CFG#Transfert|PRM#FilesList");
            Element missing = new Element("ATB", "File3", "String");
            // ChangeFrom sets the attribute value and passes the test as the source of the change.
            missing.ChangeFrom(this, "Missing.cfg");
            files.Children.Add(missing);

            DeviceStructure device = (DeviceStructure)host.SystemDevice.ExecuteSynchronousDeviceService("GetDataToExport").Single();

            // Only files that have content come back, in list order; Missing.cfg is skipped and
            // the export does not fail.
            Assert.Equal(new[] { "Configuration.cfg", "UserMenu.cfg" }, device.Configuration.Single().ConfigFiles.Keys);
        }

        [Fact]
        public void ExportLoaderDataWritesTheLoaderFile()
        {
            // reply[0] says whether the export went through, and reply[1] holds the loader file as
            // XML text.
            object[] reply = TestHost.Build().SystemDevice.ExecuteSynchronousDeviceService("ExportLoaderData");

            Assert.Equal(true, reply[0]);
            XElement file = XElement.Parse((string)reply[1]);
            // The loader file puts the protocol id at the root and a Device element that carries,
            // as attributes, the same three values GetDataToExport gives.
            XElement device = file.Element("Device");
            Assert.Equal("IOC", (string)file.Element("ProtocolID"));
            Assert.Equal(new[] { "030802", "0", ModelCompatibility }, new[] { "DeviceID", "Slot", "CompatibilityData" }.Select(a => (string)device.Attribute(a)));
            // The File elements hold the hex contents in the order Configuration.cfg, then
            // UserMenu.cfg.
            Assert.Equal(new[] { "0102030405060708", "A1A2A3A4" }, device.Descendants("File").Select(f => f.Value));
        }

        [Fact]
        public void LoaderConfigureDevicesWritesEachFileUnderItsVersionWithConsistencyOff()
        {
            Host host = TestHost.Build();
            ParametersManagerBrick parameters = host.DriveDevice.ParametersManager;
            // Each FileWritten event records "version/name consistency". The list therefore shows
            // both the version each file went under and whether consistency checking was on at
            // that moment.
            List<string> writes = new List<string>();
            ((Element)parameters.GetModel("DeviceParameters")).FileWritten += (name, version) => writes.Add(version + "/" + name + " " + parameters.ConsistencyEnabled);

            // Three contents are passed, so Missing.cfg gets "0E0F" as well; it has no version in
            // the model, and the expected writes leave it out.
            object[] reply = host.SystemDevice.ExecuteSynchronousDeviceService("LoaderConfigureDevices", Structure("030802", ModelCompatibility, "0A0B", "0C0D", "0E0F"));

            Assert.Equal(new object[] { true }, reply);
            // Both files are written while ConsistencyEnabled is false: Configuration.cfg under V1
            // and UserMenu.cfg under V2.
            Assert.Equal(new[] { "V1/Configuration.cfg False", "V2/UserMenu.cfg False" }, writes);
            // Consistency checking is switched back on once the writes are done.
            Assert.True(parameters.ConsistencyEnabled);
            // The hex "0C0D" ends up stored as the two bytes 0x0C and 0x0D under V2.
            Assert.Equal(new byte[] { 0x0C, 0x0D }, parameters.GetModel("DeviceParameters").GetFileContent("UserMenu.cfg", "V2"));
        }

        [Fact]
        public void LoaderSetTopologyWritesTheCompatibilityWordsUnderTheLoaderAction()
        {
            Host host = TestHost.Build();
            List<string> useCases = new List<string>();
            // Reads the use case at the moment Drive_PN0 changes, which captures the value in
            // force while LoaderSetTopology writes the words.
            Attribute(host, Temp + "Drive_PN0").Changed += a => useCases.Add(Extra(host, CurrentUC));
            // Starting from "EditAction" lets the check after the call prove that the service
            // restored the use case.
            host.SystemDevice.ExtraDataParametersManager.GetAttribute(CurrentUC).ChangeFrom(this, "EditAction");

            object[] reply = host.SystemDevice.ExecuteSynchronousDeviceService("LoaderSetTopology", Structure("030802", ModelCompatibility));

            Assert.Equal(new object[] { true }, reply);
            Assert.Equal(new[] { "LoaderAction" }, useCases);
            Assert.Equal("EditAction", Extra(host, CurrentUC));
            // Each listed attribute takes one word of the compatibility data and stores it as
            // decimal. For example, the first word 0003 gives Drive_NCVfromLoader "3".
            Assert.Equal(new[] { "3", "16724", "22067", "12800", "9", "1" }, new[] { "Drive_NCVfromLoader", "Drive_PN0", "Drive_PN1", "Drive_PN2", "Drive_VGP", "Drive_VFDC" }.Select(a => Value(host, Temp + a)));
            // An imported VGP that is supported asks nothing, so no dialog is recorded.
            Assert.Empty(host.FunctionManager.Dialogs);
        }

        [Fact]
        public void LoaderSetTopologyStopsAtAWordThatHasOnlyItsHighByte()
        {
            Host host = TestHost.Build();
            host.SystemDevice.ExtraDataParametersManager.GetAttribute(CurrentUC).ChangeFrom(this, "EditAction");

            // "000300" is six hex digits: the full word 0003 followed by a lone byte 00. The
            // service stops there and still answers true.
            object[] reply = host.SystemDevice.ExecuteSynchronousDeviceService("LoaderSetTopology", Structure("030802", "000300"));

            Assert.Equal(new object[] { true }, reply);
            Assert.Equal("EditAction", Extra(host, CurrentUC));
            // Drive_NCVfromLoader takes 3 from the one full word, and the attributes that follow
            // stay at 0.
            Assert.Equal(new[] { "3", "0", "0" }, new[] { "Drive_NCVfromLoader", "Drive_VCALfromLoader", "Drive_PN0" }.Select(a => Value(host, Temp + a)));
        }

        [Theory]
        [InlineData("1", "9")]
        [InlineData("0", "12")]
        public void AnImportedVgpAboveTheSupportedOnesAsksForForwardCompatibility(string answer, string vgp)
        {
            // The answers value is what the recorded dialog returns for this test: "1" or "0".
            Host host = TestHost.Build(answers: answer);

            // Replaces the four hex digits at offsets 52 to 55 with 000C, which is 12, and keeps
            // the rest of ModelCompatibility unchanged.
            host.SystemDevice.ExecuteSynchronousDeviceService("LoaderSetTopology", Structure("030802", ModelCompatibility.Substring(0, 52) + "000C" + ModelCompatibility.Substring(56)));

            KeyValuePair<string, object[]> dialog = host.FunctionManager.Dialogs.Single();
            Assert.Equal("ForwardCompatLoaderFileId", dialog.Key);
            // The dialog receives the drive's firmware version string and 9 as a ushort.
            Assert.Equal(new object[] { "V2.7IEXX", (ushort)9 }, dialog.Value);
            // With answer "1", Drive_VGP stays at 9; with answer "0", it takes the imported 12.
            Assert.Equal(vgp, Value(host, Temp + "Drive_VGP"));
        }

        [Fact]
        public void ImportLoaderDataPutsAnExportIntoAFreshProject()
        {
            // Exports from one host and imports into another, so the file moves between two
            // separate models.
            string loaderFile = (string)TestHost.Build().SystemDevice.ExecuteSynchronousDeviceService("ExportLoaderData")[1];
            Host host = TestHost.Build();
            IModel model = host.DriveDevice.ParametersManager.GetModel("DeviceParameters");
            // Filling both files with 0xFF first lets the asserts prove that the import overwrote
            // them.
            model.SetFileContent("Configuration.cfg", "V1", new byte[] { 0xFF });
            model.SetFileContent("UserMenu.cfg", "V2", new byte[] { 0xFF });

            Assert.Equal(new object[] { true }, host.SystemDevice.ExecuteSynchronousDeviceService("ImportLoaderData", loaderFile));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, model.GetFileContent("Configuration.cfg", "V1"));
            Assert.Equal(new byte[] { 0xA1, 0xA2, 0xA3, 0xA4 }, model.GetFileContent("UserMenu.cfg", "V2"));
            // Each file lands only under its own version; Configuration.cfg is not also written
            // under V2.
            Assert.False(model.FileExists("Configuration.cfg", "V2"));
            // The import also fills the Current identification, including Drive_IsStandardMode set
            // to "NO".
            Assert.Equal(new[] { "16724", "9", "NO" }, new[] { "Drive_PN0", "Drive_VGP", "Drive_IsStandardMode" }.Select(a => Value(host, Current + a)));
        }

        [Fact]
        public void ImportLoaderDataRefusesTheFileOfAnotherDevice()
        {
            Host host = TestHost.Build();
            List<string> writes = new List<string>();
            ((Element)host.DriveDevice.ParametersManager.GetModel("DeviceParameters")).FileWritten += (name, version) => writes.Add(name);
            // Writes a loader file whose device id, 030801, differs from the host drive's 030802.
            string loaderFile = DD.SysDev.Communication.LoaderFile.Write("IOC", new[] { Structure("030801", ModelCompatibility, "0A0B", "0C0D") });

            // A refused import answers false, with an empty string as the second element.
            Assert.Equal(new object[] { false, string.Empty }, host.SystemDevice.ExecuteSynchronousDeviceService("ImportLoaderData", loaderFile));
            // Nothing is written, and the Current Drive_PN0 keeps its value of 0.
            Assert.Empty(writes);
            Assert.Equal("0", Value(host, Current + "Drive_PN0"));
        }

        /// <summary>
        /// The three rows cover these cases: the drive itself refuses the can-export check, a
        /// nested board refuses it, or a nested board refuses the after-export step.
        /// </summary>
        [Theory]
        [InlineData("DeviceCanExportService", false)]
        [InlineData("DeviceCanExportService", true)]
        [InlineData("DeviceAfterExportService", true)]
        public void ExportLoaderDataIsRefusedByADeviceThatCannotExport(string service, bool nested)
        {
            Host host = TestHost.Build();
            Refusing(host, service, nested);

            object[] reply = host.SystemDevice.ExecuteSynchronousDeviceService("ExportLoaderData");

            Assert.Equal(false, reply[0]);
            // Only a refusal from DeviceCanExportService leaves reply[1] empty. When
            // DeviceAfterExportService refuses, reply[1] still holds a file even though reply[0]
            // is false.
            Assert.Equal(service == "DeviceCanExportService", reply[1].Equals(string.Empty));
        }

        [Theory]
        [InlineData("DeviceCanImportService", false)]
        [InlineData("DeviceCanImportService", true)]
        [InlineData("DeviceAfterImportService", true)]
        public void ImportLoaderDataIsRefusedByADeviceThatCannotImport(string service, bool nested)
        {
            // The loader file comes from a separate host that has not been changed.
            string loaderFile = (string)TestHost.Build().SystemDevice.ExecuteSynchronousDeviceService("ExportLoaderData")[1];
            Host host = TestHost.Build();
            Refusing(host, service, nested);
            // Setting UserMenu.cfg to 0xFF lets the assert show whether the import wrote over it.
            host.DriveDevice.ParametersManager.GetModel("DeviceParameters").SetFileContent("UserMenu.cfg", "V2", new byte[] { 0xFF });

            Assert.Equal(false, host.SystemDevice.ExecuteSynchronousDeviceService("ImportLoaderData", loaderFile)[0]);
            // A refusal from DeviceCanImportService stops the import before any write. A refusal
            // from DeviceAfterImportService comes after the files are written, so A1A2A3A4 is
            // already stored.
            Assert.Equal(service == "DeviceCanImportService" ? new byte[] { 0xFF } : new byte[] { 0xA1, 0xA2, 0xA3, 0xA4 },
                host.DriveDevice.ParametersManager.GetModel("DeviceParameters").GetFileContent("UserMenu.cfg", "V2"));
        }

        /// <summary>The drive device, or a board nested in it, answers false to the service.</summary>
        private static void Refusing(Host host, string service, bool nested)
        {
            DeviceBrick device = host.DriveDevice;
            if (nested)
            {
                // An empty DeviceBrick added under the key "Board" shows that the services also
                // ask sub-devices, not only the drive device.
                device = new DeviceBrick();
                host.DriveDevice.SubDevices.Add("Board", device);
            }
            // The service is registered on the chosen device under the given id and always answers
            // false.
            device.RegisterService(new Answer(service, device, false));
        }

        /// <summary>A device holding the given files: Configuration.cfg, UserMenu.cfg, then Missing.cfg.</summary>
        private static DeviceStructure Structure(string deviceId, string compatibility, params string[] files)
        {
            // Slot is always "0", and the single configuration is named "0".
            DeviceStructure device = new DeviceStructure { DeviceID = deviceId, Slot = "0", CompatibilityData = compatibility };
            LoaderConfigWrapper configuration = new LoaderConfigWrapper { ConfigName = "0" };
            string[] names = { "Configuration.cfg", "UserMenu.cfg", "Missing.cfg" };
            // Contents are matched to names by position. Passing more than three contents would
            // index past names and throw IndexOutOfRangeException; passing fewer gives fewer
            // files.
            for (int i = 0; i < files.Length; i++)
            {
                configuration.ConfigFiles.Add(names[i], files[i]);
            }
            device.Configuration.Add(configuration);
            return device;
        }

        private static Element Attribute(Host host, string path)
        {
            // The cast to Element gives the tests access to the Changed event.
            return (Element)host.SystemDevice.ParametersManager.GetAttribute(path);
        }

        private static string Value(Host host, string path)
        {
            // The system device's parameters manager holds the topology attributes, read here as
            // strings.
            return host.SystemDevice.ParametersManager.GetAttribute(path).AsString();
        }

        private static string Extra(Host host, string path)
        {
            // Reads from the extra-data parameters manager, where the applicative states such as
            // CurrentUC are kept.
            return host.SystemDevice.ExtraDataParametersManager.GetAttribute(path).AsString();
        }

        /// <summary>A device service that answers one fixed boolean: the test's input.</summary>
        private class Answer : SynchronousService
        {
            private readonly bool answer;

            public Answer(string serviceId, IDeviceBrick owner, bool answer)
                : base(serviceId, owner)
            {
                this.answer = answer;
            }

            protected override object[] DoExecute(params object[] arguments)
            {
                // Ignores the arguments and returns the fixed answer in a one-element array.
                return new object[] { answer };
            }
        }
    }
}
