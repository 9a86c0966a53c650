/*
 * Runs CheckOperationAllowed, UploadSystem and DownloadSystem on a host whose simulated drive is
 * described by an XDocument. Sample takes TestHost.SampleDrive and edits its root element.
 * InFault, Register and Registers build on Sample to change status words and registers. A dialog
 * is answered either by the answers given to TestHost.Build or, when a real window opens, by
 * TestHost.OnWindow, which runs an action on that window while the service call is in progress.
 * Tests then check the reply, the dialogs and errors the host records, the registers written to
 * the drive, and values in the DeviceParameters RAM configuration.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using System.Xml.Linq;
using ATV32SystemServices.Common;
using ATV32SystemServices.Loader;
using HostStandIn;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;
using Xunit;

namespace ATV32SystemServices.Tests
{
    /// <summary>
    /// CheckOperationAllowed, UploadSystem and DownloadSystem against the simulated drive.
    /// </summary>
    public class OperationTests
    {
        /// <summary>
        /// Protocol ids that AddressMismatch sets on the simulated drive; SimulatedDrive.ModbusTcp
        /// supplies the third one. The rows show that each protocol takes its address from
        /// different model parameters.
        /// </summary>
        private const string ModbusSerial = "59629a40-285f-11db-a98b-0800200c9a66";
        private const string CanOpen = "5acf9421-8950-4d76-845d-0dba019a4944";
        /// <summary>
        /// The address-mismatch tests record this state being set to the DTM address and then
        /// cleared.
        /// </summary>
        private const string AddressUsedByDtm = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#AddressUsedByDTM";
        /// <summary>
        /// The Current standard-mode attribute. SetMode changes or removes it before an upload or
        /// download.
        /// </summary>
        private const string StandardMode = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_IsStandardMode";

        [Theory]
        [InlineData("Upload")]
        [InlineData("Connect")]
        [InlineData("Download")]
        public void CheckOperationAllowedAllowsAHealthyDriveAndDisconnects(string operation)
        {
            Host host = TestHost.Build();

            // Every operation in the rows is allowed for the sample drive without any dialog.
            Assert.Equal(new object[] { true }, Check(host, operation));
            Assert.Empty(host.FunctionManager.Dialogs);
            // The drive is left disconnected once the check has finished.
            Assert.False(host.Drive.Connected);
        }

        [Fact]
        public void SaveRequestIsAllowedWithoutConnecting()
        {
            // The drive is offline, so success shows that SaveRequest does not need a connection.
            Host host = TestHost.Build(Sample(d => d.SetAttributeValue("online", "false")));

            Assert.Equal(new object[] { true }, Check(host, "SaveRequest"));
            Assert.Empty(host.FunctionManager.Dialogs);
        }

        [Fact]
        public void SaveRequestIsRefusedDuringScopeTriggering()
        {
            Host host = TestHost.Build();
            // A scope state of "TRIGGERING" blocks saving. The expected error is the resource text
            // fetched through Text, so the test follows whatever the resources say.
            host.SystemDevice.ExtraDataParametersManager.GetAttribute("MDL#ExtraDataPM|CFG#ScopeAcquisition|ATB#ScopeStateCurrent").ChangeFrom(this, "TRIGGERING");

            Assert.Equal(new object[] { false }, Check(host, "SaveRequest"));
            Assert.Equal(new[] { Text("CannotSave_DuringScopeAcquistion") }, host.ServicesManager.Errors);
        }

        [Fact]
        public void SaveRequestIsRefusedWhileTheMotorRunsConnected()
        {
            Host host = TestHost.Build();
            // Sets both motor running and connected, the combination under which the test expects
            // a refusal.
            host.SystemDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#DeviceStates|PRM#MotorRunning|ATB#value").ChangeFrom(this, true);
            host.SystemDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#ATVCommandState|PRM#State_IsConnected|ATB#command.state").ChangeFrom(this, true);

            Assert.Equal(new object[] { false }, Check(host, "SaveRequest"));
            Assert.Equal(new[] { Text("CannotSave_DuringMotorRunning") }, host.ServicesManager.Errors);
        }

        /// <summary>
        /// Each row puts a different value into register 7121. In both rows the fault dialog
        /// appears, and clicking Stop refuses the operation.
        /// </summary>
        [Theory]
        [InlineData("Upload", "3")]
        [InlineData("Connect", "77")]
        [InlineData("Download", "3")]
        public void FaultDialogStopRefuses(string operation, string lft)
        {
            Host host = TestHost.Build(InFault(lft));

            Assert.Equal(new object[] { false }, Check(host, operation, "Stop"));
            Assert.Equal(new[] { "DriveInFaultAskToContinueDialogBox" }, host.FunctionManager.Dialogs.Select(d => d.Key));
        }

        [Fact]
        public void FaultDialogClosedWithoutAClickRefuses()
        {
            Host host = TestHost.Build(InFault("3"));

            // Closing the window without pressing a button answers false and writes nothing to the
            // drive.
            Assert.Equal(new object[] { false }, TestHost.OnWindow(window => window.Close(), () => Check(host, "Upload")));
            Assert.Empty(host.Drive.Writes);
        }

        [Fact]
        public void FaultDialogResetWritesFactorySettingsAndAllows()
        {
            Host host = TestHost.Build(InFault("77"));

            Assert.Equal(new object[] { true }, Check(host, "Upload", "Reset to factory settings"));
            // The reset writes a single register, 64 into 8002, and the operation is then allowed.
            Assert.Equal(new[] { new KeyValuePair<uint, ushort>(8002, 64) }, host.Drive.Writes);
        }

        [Fact]
        public void FaultDialogResetRefusesWhenTheWriteFails()
        {
            XDocument drive = InFault("3");
            // Removing register 8002 from the simulated drive makes the reset write fail. The
            // service then refuses and reports the ERROR_RESET_TO_FACTORY_SETTINGS text.
            Register(drive.Root, "8002").Remove();
            Host host = TestHost.Build(drive);

            Assert.Equal(new object[] { false }, Check(host, "Connect", "Reset to factory settings"));
            Assert.Equal(new[] { Text("ERROR_RESET_TO_FACTORY_SETTINGS") }, host.ServicesManager.Errors);
        }

        [Fact]
        public void FaultDialogShowsTheQuestionAndContinueAllows()
        {
            Host host = TestHost.Build(InFault("3"));

            object[] reply = TestHost.OnWindow(window =>
            {
                // The window holds one label with the question and three buttons, in this order.
                Assert.Equal("The drive is in fault. How do you want to go on?", TestHost.Controls(window).OfType<Label>().Single().Text);
                Assert.Equal(new[] { "Stop", "Reset to factory settings", "Continue" }, TestHost.Controls(window).OfType<Button>().Select(b => b.Text));
                TestHost.Click(window, "Continue");
            }, () => Check(host, "Download"));

            Assert.Equal(new object[] { true }, reply);
            // Continue allows the operation with no second dialog and no writes.
            Assert.Single(host.FunctionManager.Dialogs);
            Assert.Empty(host.Drive.Writes);
        }

        [Fact]
        public void FailedConnectionBringsError1001()
        {
            // An offline drive fails to connect, and the error panel receives "Error1001" as its
            // first argument.
            Host host = TestHost.Build(Sample(d => d.SetAttributeValue("online", "false")));

            Assert.Equal(new object[] { false }, Check(host, "Upload"));
            Assert.Equal(new[] { "Error1001" }, ErrorPanels(host));
        }

        [Fact]
        public void FailedStatusReadBringsError1001()
        {
            // Without the Status element the status read fails. The same Error1001 is shown, and
            // the drive is not left connected.
            Host host = TestHost.Build(Sample(d => d.Element("Status").Remove()));

            Assert.Equal(new object[] { false }, Check(host, "Connect"));
            Assert.Equal(new[] { "Error1001" }, ErrorPanels(host));
            Assert.False(host.Drive.Connected);
        }

        /// <summary>
        /// The rows set the status words for the motor-running and current-injection cases;
        /// Download is refused with Error1031.
        /// </summary>
        [Theory]
        [InlineData("0x0004")]
        [InlineData("0x0008")]
        public void DownloadWhileMotorRunsOrCurrentInjectedBringsError1031(string status)
        {
            Host host = TestHost.Build(Sample(d => d.Element("Status").SetAttributeValue("word", status)));

            Assert.Equal(new object[] { false }, Check(host, "Download"));
            Assert.Equal(new[] { "Error1031" }, ErrorPanels(host));
        }

        [Theory]
        [InlineData(ModbusSerial, "2", "ADD=7", "7")]
        [InlineData(SimulatedDrive.ModbusTcp, "10.20.30.40", "IPM=0 IPC1=192 IPC2=168 IPC3=1 IPC4=20", "192.168.1.20")]
        [InlineData(SimulatedDrive.ModbusTcp, "10.20.30.40", "IPM=1 IPA1=172 IPA2=16 IPA3=0 IPA4=9", "172.16.0.9")]
        [InlineData(CanOpen, "5", "ADCO=9", "9")]
        public void AddressMismatchAnsweredDtmPutsTheModelAddressIntoTheConnection(string protocol, string connection, string model, string expected)
        {
            Host host = AddressMismatch(protocol, connection, model, "DTM");
            List<string> used = new List<string>();
            ((Element)host.SystemDevice.ExtraDataParametersManager.GetAttribute(AddressUsedByDtm)).Changed += a => used.Add(a.AsString());

            Assert.Equal(new object[] { true }, Check(host, "Connect"));
            // The first argument of the mismatch dialog carries both addresses: ComAddress from
            // the connection and DtmAddress from the model.
            AddressMismatchInfo info = (AddressMismatchInfo)host.FunctionManager.Dialogs.Single(d => d.Key == "AddressMismatchWarningDialog").Value[0];
            Assert.Equal(new[] { connection, expected }, new[] { info.ComAddress, info.DtmAddress });
            // Answering DTM writes the model address into the connection and fires exactly one
            // OnParameterChanged event.
            Assert.Equal(expected, ConnectionAddress(host));
            Assert.Equal(new[] { "OnParameterChanged" }, host.ServicesManager.Events);
            // During the check, AddressUsedByDTM is set to the model address and then back to
            // empty.
            Assert.Equal(new[] { expected, string.Empty }, used);
        }

        [Theory]
        [InlineData(ModbusSerial, "2", "ADD=7")]
        [InlineData(SimulatedDrive.ModbusTcp, "10.20.30.40", "IPM=0 IPC1=192 IPC2=168 IPC3=1 IPC4=20")]
        [InlineData(CanOpen, "5", "ADCO=9")]
        public void AddressMismatchAnsweredComChangesNothing(string protocol, string connection, string model)
        {
            // Answering COM still shows the dialog, but the connection address is kept, no event
            // fires and AddressUsedByDTM stays empty.
            Host host = AddressMismatch(protocol, connection, model, "COM");

            Assert.Equal(new object[] { true }, Check(host, "Connect"));
            Assert.Equal(new[] { "AddressMismatchWarningDialog" }, host.FunctionManager.Dialogs.Select(d => d.Key));
            Assert.Equal(connection, ConnectionAddress(host));
            Assert.Empty(host.ServicesManager.Events);
            Assert.Equal(string.Empty, host.SystemDevice.ExtraDataParametersManager.GetAttribute(AddressUsedByDtm).AsString());
        }

        /// <summary>
        /// With "YES", IPC1 reads 0 after the upload. With "NO", or with the attribute removed, it
        /// takes the 192 from the drive.
        /// </summary>
        [Theory]
        [InlineData("YES", 0)]
        [InlineData("NO", 192)]
        [InlineData(null, 192)]
        public void UploadSystemPutsTheDriveRamValuesIntoTheModel(string mode, ushort expectedIpc1)
        {
            Host host = TestHost.Build(Sample(d =>
            {
                // Each Registers block starts at its address. Words "7 1" start at 4001, so ADD
                // reads 7. Words "0 192 168 1 20" start at 4010, which puts 192 at 4011, where
                // IPC1 comes from.
                Registers(d, "4001").SetAttributeValue("words", "7 1");
                Registers(d, "4010").SetAttributeValue("words", "0 192 168 1 20");
            }));
            SetMode(host, mode);

            Assert.Equal(new object[] { true }, host.SystemDevice.ExecuteSynchronousDeviceService("UploadSystem"));
            // The uploaded values arrive in the model as ushort.
            Assert.Equal((ushort)7, RamValue(host, "ADD").AsObject());
            Assert.Equal(expectedIpc1, RamValue(host, "IPC1").AsObject());
        }

        [Theory]
        [InlineData("YES", 0)]
        [InlineData("NO", 192)]
        [InlineData(null, 192)]
        public void DownloadSystemPutsTheModelValuesIntoTheDrive(string mode, ushort expectedIpc1)
        {
            Host host = TestHost.Build();
            SetMode(host, mode);
            // ADD and IPC1 are set as ints, and the download sends them to registers 4001 and
            // 4011.
            RamValue(host, "ADD").ChangeFrom(this, 7);
            RamValue(host, "IPC1").ChangeFrom(this, 192);

            Assert.Equal(new object[] { true }, host.SystemDevice.ExecuteSynchronousDeviceService("DownloadSystem"));
            Assert.Equal((ushort)7, host.Drive.Registers[4001]);
            // With "YES", register 4011 reads 0; with "NO", or with the attribute missing, it
            // holds the 192 from the model.
            Assert.Equal(expectedIpc1, host.Drive.Registers[4011]);
        }

        /// <summary>Sets the drive's standard mode, or takes the attribute out of the topology for null.</summary>
        private void SetMode(Host host, string mode)
        {
            // For null, the path cut at its last '|' leads to the Drive_Identification element,
            // and its Drive_IsStandardMode child is removed. The services then see a topology
            // without that attribute.
            if (mode != null)
            {
                host.SystemDevice.ParametersManager.GetAttribute(StandardMode).ChangeFrom(this, mode);
            }
            else
            {
                ((Element)host.SystemDevice.ParametersManager.GetElement(StandardMode.Remove(StandardMode.LastIndexOf('|')))).Children.RemoveAll(e => e.Id == "Drive_IsStandardMode");
            }
        }

        private static object[] Check(Host host, string operation)
        {
            // The operation name is passed as the service's only argument.
            return host.SystemDevice.ExecuteSynchronousDeviceService("CheckOperationAllowed", operation);
        }

        /// <summary>Checks the operation, clicking the button of the drive-in-fault dialog it shows.</summary>
        private static object[] Check(Host host, string operation, string button)
        {
            // Click presses the button with the matching text on the window that opens during the
            // check.
            return TestHost.OnWindow(window => TestHost.Click(window, button), () => Check(host, operation));
        }

        private static XDocument Sample(Action<XElement> change)
        {
            // The change runs on the root element of the sample drive before the document goes to
            // TestHost.Build.
            XDocument drive = TestHost.SampleDrive();
            change(drive.Root);
            return drive;
        }

        private static XDocument InFault(string lft)
        {
            return Sample(d =>
            {
                // Sets status word 0x0020 and puts the given value into register 7121, which makes
                // the fault-dialog tests see the drive in fault.
                d.Element("Status").SetAttributeValue("word", "0x0020");
                Register(d, "7121").SetAttributeValue("value", lft);
            });
        }

        private static XElement Register(XElement drive, string address)
        {
            // Single throws if the sample drive has no Register element at the address, or more
            // than one.
            return drive.Elements("Register").Single(r => (string)r.Attribute("address") == address);
        }

        private static XElement Registers(XElement drive, string start)
        {
            // A Registers element is a block found by its start address, unlike a single Register
            // element.
            return drive.Elements("Registers").Single(r => (string)r.Attribute("start") == start);
        }

        private static IEnumerable<object> ErrorPanels(Host host)
        {
            // Each error panel's first argument is the error name, such as "Error1001".
            return host.FunctionManager.Dialogs.Where(d => d.Key == "ErrorMessageDisplayPanel").Select(d => d.Value[0]);
        }

        /// <summary>
        /// A host whose connection uses the protocol and address given, whose drive model holds the
        /// "ID=value ..." settings, and whose user answers the mismatch dialog with the answer.
        /// </summary>
        private static Host AddressMismatch(string protocol, string connection, string model, string answer)
        {
            Host host = TestHost.Build(Sample(d =>
            {
                d.SetAttributeValue("protocol", protocol);
                d.SetAttributeValue("address", connection);
            }), answers: answer);
            // "IPM=0 IPC1=192" splits into ["IPM","0"] and ["IPC1","192"]. Each value is written
            // as a string to the RAM parameter of that name, with the host as the source.
            foreach (string[] setting in model.Split(' ').Select(s => s.Split('=')))
            {
                RamValue(host, setting[0]).ChangeFrom(host, setting[1]);
            }
            return host;
        }

        private static string ConnectionAddress(Host host)
        {
            // Takes the first item of the connection info, the address, as text in the invariant
            // culture so numbers format the same everywhere.
            return Convert.ToString(host.Drive.GetUserConnectionInfoAsObjects()[0], CultureInfo.InvariantCulture);
        }

        private static IAttribute RamValue(Host host, string parameter)
        {
            // The path runs from the DeviceParameters model through the RAM configuration and the
            // named parameter to its Value attribute.
            return host.DriveDevice.ParametersManager.GetModel("DeviceParameters").GetConfiguration("RAM").GetParameter(parameter).GetAttribute("Value");
        }

        private static string Text(string name)
        {
            // Reads the string from the resources of the assembly that holds LoaderGetProtocolID,
            // in the invariant culture. These are the texts the services put into
            // ServicesManager.Errors.
            return new ResourceManager("ATV32SystemServices.Properties.Resources", typeof(LoaderGetProtocolID).Assembly).GetString(name, CultureInfo.InvariantCulture);
        }
    }
}
