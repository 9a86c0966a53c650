/*
 * Runs the system device's identification services against a drive simulated from an XML
 * description, and checks the attribute values, dialogs, function-panel states and register writes
 * each service leaves behind. A test takes the sample drive document and edits objects or
 * registers with the helpers at the bottom. It then passes the document to TestHost.Build, with
 * whether a project exists and a string of dialog answers, and calls a service by name through
 * ExecuteSynchronousDeviceService. Values kept in parameters rather than in the drive, such as the
 * downgraded-communication flags, are set on the built host before the service runs.
 */
using System.Linq;
using System.Xml.Linq;
using ATV32SystemServices.Identification;
using HostStandIn;
using ParametersManager.Valorizations;
using Xunit;

namespace ATV32SystemServices.Tests
{
    public class IdentificationTests
    {
        /// <summary>
        /// Prefix of the identification attributes in the temporary topology; callers append an
        /// attribute name such as Drive_VGP.
        /// </summary>
        private const string Temp = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#";
        private const string Current = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification|ATB#";
        /// <summary>
        /// Prefix of the communication-mode parameters in the extra-data manager; callers append a
        /// parameter name and then "|ATB#value".
        /// </summary>
        private const string CommunicationMode = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|PRM#";

        [Fact]
        public void UpdateTopologyFromPhysicalWithoutProjectWritesTheDriveIdentificationIntoTheTemporaryTopology()
        {
            XDocument drive = TestHost.SampleDrive();
            SetObject(drive, "0x85", "0x0005 0 0x1302 0 0 0 0x0004 0x1122 0x3344");
            // With false as the second argument the values land under the Temp prefix, while the
            // Current firmware version stays empty, as the last assertion checks.
            Host host = TestHost.Build(drive, false);

            Assert.Equal(new object[] { true }, host.SystemDevice.ExecuteSynchronousDeviceService("UpdateTopologyFromPhysical"));
            Assert.Equal(new[] { "Zallanex Electric", "ATV32H075N4", "9", "V2.7IEXX", "XX X9 12 345 678" },
                new[] { "Drive_Vendor name", "Drive_Reference", "Drive_VGP", "Drive_Firmware Version", "Drive_Product serial number" }.Select(a => Value(host, Temp + a)));
            Assert.Equal(new[] { "V1.2IE17", "XX X8 22 334 455", "V1.1IE05", "XX X7 66 778 899", "5", "V1.3IE02", "XX X4 11 223 344" },
                new[] { "Drive_Internal Card 1 Info.Version", "Drive_Internal Card 1 Info.Serial number", "Drive_Internal Card 2 Info.Version", "Drive_Internal Card 2 Info.Serial number", "Drive_O1CT", "Drive_Option Board.Version", "Drive_Option Board.Serial Number" }.Select(a => Value(host, Temp + a)));
            // The service also writes outside the topology, into the extra-data manager's motor
            // reference mapping.
            Assert.Equal("300", host.SystemDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#MotorReferenceMapping|PRM#MPTS|ATB#value").AsString());
            Assert.Equal(string.Empty, Value(host, Current + "Drive_Firmware Version"));
        }

        [Fact]
        public void UpdateTopologyFromPhysicalWithProjectRefreshesTheCurrentTopologyButNotReferenceAndVgp()
        {
            Host host = TestHost.Build();

            Assert.Equal(new object[] { true }, host.SystemDevice.ExecuteSynchronousDeviceService("UpdateTopologyFromPhysical"));
            Assert.Equal("V2.7IEXX", Value(host, Current + "Drive_Firmware Version"));
            // With a project, only some Current attributes are refreshed: Reference stays empty
            // and VGP stays "0" while the firmware version is filled.
            Assert.Equal(string.Empty, Value(host, Current + "Drive_Reference"));
            Assert.Equal("0", Value(host, Current + "Drive_VGP"));
        }

        [Theory]
        [InlineData("Ui.CreateProjectOnlineAction", "1", true)]
        [InlineData("Ui.CreateProjectOnlineAction", "0", false)]
        [InlineData("Ui.OtherAction", "", false)]
        [InlineData(null, "", false)]
        public void UpdateTopologyFromPhysicalInDowngradedModeAsksForForwardCompatibility(string currentUC, string answer, bool expected)
        {
            XDocument drive = TestHost.SampleDrive();
            SetObject(drive, "0x81", "11 1");
            Host host = TestHost.Build(drive, false, answer);
            // VGP is preset to 1 so the last assertion can tell whether the service overwrote it.
            host.SystemDevice.ParametersManager.GetAttribute(Temp + "Drive_VGP").ChangeFrom(this, 1);
            // Sets the downgraded state that makes the service consider the forward-compatibility
            // question.
            Extra(host, CommunicationMode + "DowngradedCom|ATB#value").ChangeFrom(this, true);
            if (currentUC != null)
            {
                Extra(host, "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#CurrentUC").ChangeFrom(this, currentUC);
            }
            else
            {
                ((Element)host.SystemDevice.ExtraDataParametersManager.GetElement("MDL#Environment|CFG#States|CFG#ApplicativeStates")).Children.RemoveAll(e => e.Id == "CurrentUC");
            }

            Assert.Equal(new object[] { expected }, host.SystemDevice.ExecuteSynchronousDeviceService("UpdateTopologyFromPhysical"));
            // The displayed version is written in every row, whatever the answer.
            Assert.Equal("V2.7IEXX", Value(host, Temp + "Drive_Displayed Version"));
            // The dialog appears only in the rows with a non-empty answer, both of which use the
            // create-project-online action; e.g. ("Ui.CreateProjectOnlineAction", "0", false)
            // shows the dialog and still returns false.
            Assert.Equal(answer.Length != 0, host.FunctionManager.Dialogs.Any(d => d.Key == "ForwardCompatibilityConfirmationId"));
            // Once the question is asked, VGP becomes "9" even when the answer refuses; in the
            // other two rows it keeps the preset "1".
            Assert.Equal(answer.Length != 0 ? "9" : "1", Value(host, Temp + "Drive_VGP"));
        }

        [Fact]
        public void CheckPhysicalReferenceAcceptsASupportedAtv32()
        {
            Host host = TestHost.Build();

            Assert.Equal(new object[] { true }, host.SystemDevice.ExecuteSynchronousDeviceService("CheckPhysicalReference"));
            Assert.Empty(host.FunctionManager.Dialogs);
            // The drive ends disconnected after the check.
            Assert.False(host.Drive.Connected);
        }

        [Fact]
        public void CheckPhysicalReferenceRefusesAnUnsupportedReference()
        {
            XDocument drive = TestHost.SampleDrive();
            drive.Root.Elements("Object").Single(o => (string)o.Attribute("id") == "0x01").SetAttributeValue("text", "ATV32H999N4");
            Host host = TestHost.Build(drive);

            Assert.Equal(new object[] { false }, host.SystemDevice.ExecuteSynchronousDeviceService("CheckPhysicalReference"));
            // The unsupported reference yields exactly one dialog, whose first value is the error
            // code.
            Assert.Equal("Error1018", host.FunctionManager.Dialogs.Single().Value[0]);
        }

        [Fact]
        public void CheckPhysicalReferenceRefusesADriveThatDoesNotConnect()
        {
            XDocument drive = TestHost.SampleDrive();
            drive.Root.SetAttributeValue("online", "false");
            Host host = TestHost.Build(drive);

            Assert.Equal(new object[] { false }, host.SystemDevice.ExecuteSynchronousDeviceService("CheckPhysicalReference"));
            Assert.Equal("Error1001", host.FunctionManager.Dialogs.Single().Value[0]);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("0x6300 0 0x4154 0x5633 0x3248 0x3037 0x354E 0x3400 0 0")]
        public void ATypeWithASpaceIsCorrectedOnTheIdentificationRegistersEachTime(string wordsFrom0xD00)
        {
            XDocument drive = DriveWithSpaceInType(2);
            if (wordsFrom0xD00 != null)
            {
                // The reference after null words: some register values are below 0x1000.
                drive.Root.Add(new XElement("Registers", new XAttribute("start", "0xD00"), new XAttribute("words", wordsFrom0xD00)));
            }
            Host host = TestHost.Build(drive, true, "1\n1\n1\n1\n");
            // ToList keeps the values read now, so each run restores the drive's original
            // identification rather than what the previous run wrote; the range 0xCF8 to 0xD09
            // holds 0xD09 - 0xCF8 + 1 = 18 addresses.
            var identification = host.Drive.Registers.Where(r => r.Key >= 0xCF8 && r.Key <= 0xD09).ToList();

            for (int run = 0; run < 2; run++)
            {
                // The drive reports the same faulty identification again.
                identification.ForEach(r => host.Drive.Registers[r.Key] = r.Value);
                host.Drive.Writes.Clear();
                Assert.Equal(new object[] { true }, host.SystemDevice.ExecuteSynchronousDeviceService("CheckPhysicalReference"));
                // The expected order is register 1500, then the 18 identification addresses in
                // ascending order, then 1500 again: 20 writes per run.
                Assert.Equal(new uint[] { 1500 }.Concat(Enumerable.Range(0xCF8, 18).Select(a => (uint)a)).Concat(new uint[] { 1500 }), host.Drive.Writes.Select(w => w.Key));
                // Only the values of the two writes to register 1500 are checked, not the
                // rewritten identification words.
                Assert.Equal(new ushort[] { 0x5450, 0x5250 }, new[] { host.Drive.Writes.First().Value, host.Drive.Writes.Last().Value });
            }
            // Only the first two dialogs are checked; the answer string holds four answers for the
            // dialogs across both runs.
            Assert.Equal(new[] { "WarningForIdentificationParameters", "ResultFromUpdateIdentificationId" }, host.FunctionManager.Dialogs.Take(2).Select(d => d.Key));
        }

        [Theory]
        [InlineData(2, "0", null)]
        [InlineData(5, "", "Error1011")]
        public void ACorrectionRefusedOrInAnotherDriveStateWritesNothing(int driveState, string answer, string error)
        {
            // Drive state 2 with answer "0" covers a refused correction; state 5 with no answer
            // covers a drive in another state.
            Host host = TestHost.Build(DriveWithSpaceInType(driveState), true, answer);

            Assert.Equal(new object[] { false }, host.SystemDevice.ExecuteSynchronousDeviceService("CheckPhysicalReference"));
            Assert.Empty(host.Drive.Writes);
            // Dialogs whose first value is not a string are skipped, so the refused row passes as
            // long as no error code appears, and the state-5 row needs Error1011 as the first one.
            Assert.Equal(error, host.FunctionManager.Dialogs.Select(d => d.Value.FirstOrDefault() as string).FirstOrDefault(e => e != null));
        }

        [Fact]
        public void CheckPhysicalTopologyWithTheDriveDeviceComparesItsCompatibilityData()
        {
            Host host = TestHost.Build();

            // The two results are the check and, judging by the project-less test, whether a
            // project exists; here both are true.
            Assert.Equal(new object[] { true, true }, host.SystemDevice.ExecuteSynchronousDeviceService("CheckPhysicalTopology"));
            Assert.Equal(new[] { "False", "NONE", "NUTRAL" }, CompatibilityState(host));
        }

        [Fact]
        public void CheckPhysicalTopologyRefusesADriveOfOtherCompatibilityData()
        {
            XDocument drive = TestHost.SampleDrive();
            // Word 8 of the compatibility block is changed to 33, which differs from the project's
            // data and is refused with Error1006.
            SetCompatibilityWord(drive, 8, 33);
            Host host = TestHost.Build(drive);

            Assert.Equal(new object[] { false, true }, host.SystemDevice.ExecuteSynchronousDeviceService("CheckPhysicalTopology"));
            Assert.Equal("Error1006", host.FunctionManager.Dialogs.Single().Value[0]);
        }

        /// <summary>
        /// Each row writes words 13 and 14 (the drive's VGP and lowest VGP); e.g. 10 and 10 gives
        /// DOWNLOAD_ONLY with DRIVE_INCONSISTENT, while 10 and 1 gives DRIVE_SUP for both.
        /// </summary>
        [Theory]
        [InlineData(8, 1, "True", "DRIVE_LESS", "DRIVE_LESS")]
        [InlineData(10, 10, "True", "DOWNLOAD_ONLY", "DRIVE_INCONSISTENT")]
        [InlineData(10, 1, "True", "DRIVE_SUP", "DRIVE_SUP")]
        public void CheckPhysicalTopologySetsTheDowngradedModeFromTheVgpWords(int driveVgp, int driveLowestVgp, string downgraded, string mode, string compatibility)
        {
            XDocument drive = TestHost.SampleDrive();
            SetCompatibilityWord(drive, 13, driveVgp);
            SetCompatibilityWord(drive, 14, driveLowestVgp);
            Host host = TestHost.Build(drive);

            Assert.Equal(new object[] { true, true }, host.SystemDevice.ExecuteSynchronousDeviceService("CheckPhysicalTopology"));
            Assert.Equal(new[] { downgraded, mode, compatibility }, CompatibilityState(host));
        }

        [Theory]
        [InlineData(9, 1, true, "NONE", null)]
        [InlineData(12, 9, true, "DRIVE_SUP", null)]
        [InlineData(12, 11, false, "NONE", "Error1014")]
        public void CheckPhysicalTopologyWithoutProjectComparesTheSupportedVgps(int driveVgp, int driveLowestVgp, bool expected, string mode, string error)
        {
            XDocument drive = TestHost.SampleDrive();
            SetCompatibilityWord(drive, 13, driveVgp);
            SetCompatibilityWord(drive, 14, driveLowestVgp);
            Host host = TestHost.Build(drive, false);
            // An earlier check left the downgraded state.
            Extra(host, CommunicationMode + "DowngradedCom|ATB#value").ChangeFrom(this, true);
            Extra(host, CommunicationMode + "DowngradedMode|ATB#value").ChangeFromString(this, "DOWNLOAD_ONLY");

            Assert.Equal(new object[] { expected, false }, host.SystemDevice.ExecuteSynchronousDeviceService("CheckPhysicalTopology"));
            // DowngradedCom must read "True" exactly when the mode is not NONE, e.g. the (12, 9)
            // row gives True and DRIVE_SUP.
            Assert.Equal(new[] { (mode != "NONE").ToString(), mode }, CompatibilityState(host).Take(2));
            Assert.Equal(error, host.FunctionManager.Dialogs.Select(d => (string)d.Value[0]).SingleOrDefault());
            // When a refusal dialog appears, its second value must be a non-empty string.
            Assert.True(error == null || ((string)host.FunctionManager.Dialogs.Single().Value[1]).Length > 0);
        }

        [Theory]
        [InlineData(null, "V2.7IE00")]
        [InlineData("0x0020 0x0000", "")]
        public void GetDriveVersionFormatsWordTwoOfTheIdentification(string words, string version)
        {
            XDocument drive = TestHost.SampleDrive();
            if (words != null)
            {
                SetObject(drive, "0x80", words);
            }
            Host host = TestHost.Build(drive);
            // GetDriveVersion is called directly on IdentificationTools rather than through a
            // service, so the test connects the drive itself first.
            host.Drive.Connect();

            Assert.Equal(version, new IdentificationTools(host.SystemDevice, "test").GetDriveVersion());
        }

        [Theory]
        [InlineData("5acf9421-8950-4d76-845d-0dba019a4944", 1)]
        [InlineData("59629a40-285f-11db-a98b-0800200c9a66", 0)]
        public void TheCommandPanelIsHiddenOnCanopenOnly(string protocol, int changes)
        {
            XDocument drive = TestHost.SampleDrive();
            drive.Root.SetAttributeValue("protocol", protocol);
            Host host = TestHost.Build(drive);

            new IdentificationTools(host.SystemDevice, "UpdateTopologyFromPhysical").UpdateCommandPanelDisplayStatus();

            // Enumerable.Repeat with a count of 0 yields nothing, so the second row expects no
            // function-state change at all.
            Assert.Equal(Enumerable.Repeat("SystemFunctions|CommandPanelDisplay|Status.hidden=true", changes), host.FunctionManager.FunctionStates);
        }

        /// <summary>
        /// Builds a drive whose type word carries a space and whose state register 0xCA8 holds the
        /// given state, so the correction tests can vary only the state.
        /// </summary>
        private static XDocument DriveWithSpaceInType(int driveState)
        {
            XDocument drive = TestHost.SampleDrive();
            SetCompatibilityWord(drive, 7, 0x3220);
            drive.Root.Elements("Register").Single(r => (string)r.Attribute("address") == "0xCA8").SetAttributeValue("value", driveState);
            return drive;
        }

        /// <summary>
        /// Replaces one space-separated word of the register block starting at 0xC80, counted from
        /// 0, with the value in decimal; e.g. 0x3220 is written as "12832". Single throws unless
        /// exactly one such block exists.
        /// </summary>
        private static void SetCompatibilityWord(XDocument drive, int index, int value)
        {
            XElement block = drive.Root.Elements("Registers").Single(r => (string)r.Attribute("start") == "0xC80");
            string[] words = ((string)block.Attribute("words")).Split(' ');
            words[index] = value.ToString();
            block.SetAttributeValue("words", string.Join(" ", words));
        }

        private static void SetObject(XDocument drive, string id, string words)
        {
            // Single throws unless exactly one object has this id, so a typo in the id fails the
            // test instead of silently changing nothing.
            drive.Root.Elements("Object").Single(o => (string)o.Attribute("id") == id).SetAttributeValue("words", words);
        }

        private static string Value(Host host, string path)
        {
            // Reads from the main parameters manager, where the topology attributes live.
            return host.SystemDevice.ParametersManager.GetAttribute(path).AsString();
        }

        private static ParametersManager.Valorizations.Attributes.IAttribute Extra(Host host, string path)
        {
            return host.SystemDevice.ExtraDataParametersManager.GetAttribute(path);
        }

        private static string[] CompatibilityState(Host host)
        {
            // The three values come back in this order as strings, so booleans compare as "True"
            // or "False".
            return new[] { "DowngradedCom", "DowngradedMode", "CompatibilityMode" }.Select(p => Extra(host, CommunicationMode + p + "|ATB#value").AsString()).ToArray();
        }
    }
}
