/*
 * Exercises GetDevicesModulesToLoad, PrintTopology, GetControlParameters and the function
 * manager's confirmation dialog, each on a host built anew. Module tests set Temp topology
 * attributes or the SwitchMode state, run the service, and read back the mode and module names it
 * wrote. Control-parameter tests compare the generated XML, a stored value and the answer of a
 * sub-service registered with the services manager. Confirmation tests show the real dialog
 * through TestHost.OnWindow, act on the open window and check the reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ArchitectureLayer.Services;
using GUILibraryInterfaces.DialogBox;
using HostStandIn;
using Xunit;

namespace ATV32SystemServices.Tests
{
    public class ServicesTests
    {
        /// <summary>
        /// Path prefixes under the drive's Temp topology; BoardTemp reaches the ATV32OB_Temp node
        /// below it.
        /// </summary>
        private const string DriveTemp = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|";
        private const string DriveMode = DriveTemp + "PRM#Drive_Identification|ATB#Drive_IsStandardMode";
        private const string DriveModule = DriveTemp + "ATB#DeviceModuleToLoad";
        private const string BoardTemp = DriveTemp + "CFG#ATV32OB_Temp|";
        private const string ApplicativeStates = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#";

        /// <summary>
        /// EXPERT_ONLY writes mode "NO" and module Drive.V9; STANDARD writes "YES" and
        /// Drive.V9Standard.
        /// </summary>
        [Theory]
        [InlineData("EXPERT_ONLY", "NO", "Drive.V9")]
        [InlineData("STANDARD", "YES", "Drive.V9Standard")]
        public void GetDevicesModulesToLoadSetsTheDriveModeAndModuleFromTheSwitchMode(string switchMode, string mode, string module)
        {
            Host host = TestHost.Build();
            host.SystemDevice.ExtraDataParametersManager.GetAttribute(ApplicativeStates + "SwitchMode").ChangeFromString(this, switchMode);

            // The reply is ignored; only the attributes the service writes are checked.
            host.SystemDevice.ExecuteSynchronousDeviceService("GetDevicesModulesToLoad");

            Assert.Equal(mode, host.SystemDevice.ParametersManager.GetAttribute(DriveMode).AsString());
            Assert.Equal(module, host.SystemDevice.ParametersManager.GetAttribute(DriveModule).AsString());
        }

        /// <summary>
        /// The module is built from the board name, with ".Standard" added when the mode is "YES".
        /// "None" with an empty mode gives "None.v1".
        /// </summary>
        [Theory]
        [InlineData("Profinet", "NO", "ATV32Dtm.OB.Profinet.v1")]
        [InlineData("Profinet", "YES", "ATV32Dtm.OB.Profinet.v1.Standard")]
        [InlineData("None", "", "None.v1")]
        public void GetDevicesModulesToLoadWritesTheOptionBoardModule(string name, string mode, string module)
        {
            Host host = TestHost.Build();
            host.SystemDevice.ParametersManager.GetAttribute(BoardTemp + "PRM#ATV32OB_Identification|ATB#ATV32OB_Name").ChangeFromString(this, name);
            host.SystemDevice.ParametersManager.GetAttribute(BoardTemp + "PRM#ATV32OB_Identification|ATB#ATV32OB_IsStandardMode").ChangeFromString(this, mode);

            host.SystemDevice.ExecuteSynchronousDeviceService("GetDevicesModulesToLoad");

            Assert.Equal(module, host.SystemDevice.ParametersManager.GetAttribute(BoardTemp + "ATB#DeviceModuleToLoad").AsString());
        }

        [Fact]
        public void GetDevicesModulesToLoadLeavesTheModuleOfADriveThatNoEntryFits()
        {
            Host host = TestHost.Build();
            // VGP 7, with Drive.V8 set beforehand, fits no entry. The service leaves the module
            // untouched, so Drive.V8 remains.
            host.SystemDevice.ParametersManager.GetAttribute(DriveTemp + "PRM#Drive_Identification|ATB#Drive_VGP").ChangeFromString(this, "7");
            host.SystemDevice.ParametersManager.GetAttribute(DriveModule).ChangeFromString(this, "Drive.V8");

            host.SystemDevice.ExecuteSynchronousDeviceService("GetDevicesModulesToLoad");

            Assert.Equal("Drive.V8", host.SystemDevice.ParametersManager.GetAttribute(DriveModule).AsString());
        }

        [Fact]
        public void PrintTopologyGivesTheCurrentIdentificationAndTheShippedImages()
        {
            Host host = TestHost.Build();
            // The topology is applied before PrintTopology runs.
            host.SystemDevice.ApplyTopology(false);

            // The first item of the reply is a table of rows, each row a name followed by its
            // value.
            string[][] table = (string[][])host.SystemDevice.ExecuteSynchronousDeviceService("PrintTopology")[0];

            // The first two rows point at image files in an ATV32 folder, and the next assert
            // requires both files to exist on disk.
            Assert.EndsWith(Path.Combine("ATV32", "BrandLogoForPrinting.gif"), table.Single(r => r[0] == "BrandImage")[1]);
            Assert.EndsWith(Path.Combine("ATV32", "ATV32Notebook.png"), table.Single(r => r[0] == "DriveImage")[1]);
            Assert.All(table.Take(2), r => Assert.True(File.Exists(r[1])));
            Assert.Contains(new[] { "Drive_Reference", "ATV32H075N4" }, table);
            Assert.Contains(new[] { "Drive_Firmware Version", "V2.7IEXX" }, table);
        }

        /// <summary>
        /// The tag is cut to its first 16 characters, so the 18 letters A to R become A to P. The
        /// second row's quote, angle brackets and ampersand come back unchanged after the XML is
        /// parsed.
        /// </summary>
        [Theory]
        [InlineData("ABCDEFGHIJKLMNOPQR", "ABCDEFGHIJKLMNOP")]
        [InlineData("Tom's <A&B>", "Tom's <A&B>")]
        public void GetControlParametersPutsTheTagCutTo16InTheXml(string tag, string value)
        {
            Host host = TestHost.Build();
            host.SystemDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#ProjectInformation|ATB#DtmTag").ChangeFromString(this, tag);

            XDocument xml = XDocument.Parse((string)host.SystemDevice.ExecuteSynchronousDeviceService("GetControlParameters")[0]);

            // The same cut tag fills DeviceName, AddressMode and EtherNetMode.
            string[] ids = { "DeviceName", "AddressMode", "EtherNetMode" };
            Assert.Equal(new[] { value, value, value },
                ids.Select(id => (string)xml.Descendants("Parameter").Single(p => (string)p.Attribute("id") == id).Attribute("value")));
        }

        [Fact]
        public void GetControlParametersReturnsTheStoredValue()
        {
            Host host = TestHost.Build();
            // Once a value is stored, the service returns it as it is instead of generating XML.
            host.SystemDevice.ExtraDataParametersManager.GetAttribute(ApplicativeStates + "ControlParameters").ChangeFromString(this, "<Stored/>");

            Assert.Equal(new object[] { "<Stored/>" }, host.SystemDevice.ExecuteSynchronousDeviceService("GetControlParameters"));
        }

        [Fact]
        public void GetControlParametersLetsTheRegisteredSubServiceAnswer()
        {
            Host host = TestHost.Build();
            host.SystemDevice.ExtraDataParametersManager.GetAttribute(ApplicativeStates + "ControlParameters").ChangeFromString(this, "<Stored/>");
            // The answer of a registered GetCurrentControlParameters service takes precedence over
            // the stored value.
            host.ServicesManager.Register(new CurrentControlParameters());

            Assert.Equal(new object[] { "<FromSubService/>" }, host.SystemDevice.ExecuteSynchronousDeviceService("GetControlParameters"));
        }

        [Fact]
        public void ConfirmationShowsLinesPictureButtonsAndTitleAndOkGivesOk()
        {
            object[] reply = Confirm(DialogBoxStyle.OkCancel, window =>
            {
                Assert.Equal("Title", window.Text);
                // Labels and buttons are sorted, so the checks do not depend on the order of the
                // controls.
                Assert.Equal(new[] { "line 1", "line 2" }, TestHost.Controls(window).OfType<Label>().Select(l => l.Text).OrderBy(t => t));
                Assert.NotNull(TestHost.Controls(window).OfType<PictureBox>().Single().Image);
                Assert.Equal(new[] { "Cancel", "Ok" }, TestHost.Controls(window).OfType<Button>().Select(b => b.Text).OrderBy(t => t));
                TestHost.Click(window, "Ok");
            });

            // Ok comes back as the DialogBoxResult value itself.
            Assert.Equal(new object[] { DialogBoxResult.Ok }, reply);
        }

        [Fact]
        public void ConfirmationGivesTheNumberOfAnotherButton()
        {
            object[] reply = Confirm(DialogBoxStyle.YesNoCancel, window => TestHost.Click(window, "No"));

            // No comes back as its int value, not as the enum.
            Assert.Equal(new object[] { (int)DialogBoxResult.No }, reply);
        }

        [Fact]
        public void ConfirmationClosedWithoutAClickGivesNone()
        {
            object[] reply = Confirm(DialogBoxStyle.OkCancel, window => window.Close());

            // Closing the window without a click gives DialogBoxResult.None.
            Assert.Equal(new object[] { DialogBoxResult.None }, reply);
        }

        /// <summary>
        /// Shows the confirmation dialog through the function manager; <paramref name="act"/> runs on
        /// the open window.
        /// </summary>
        private static object[] Confirm(DialogBoxStyle style, Action<Form> act)
        {
            Host host = TestHost.Build();
            // DisplayComplexDialogBox returns its reply once act has handled the window.
            object[] reply = TestHost.OnWindow(act, () => host.FunctionManager.DisplayComplexDialogBox("ServiceAuthorizationAttentionMessageBox",
                new List<string> { "line 1", "line 2" }, style, "Title"));
            // The host records exactly one dialog, under the key used for the call.
            Assert.Equal("ServiceAuthorizationAttentionMessageBox", host.FunctionManager.Dialogs.Single().Key);
            return reply;
        }

        private class CurrentControlParameters : SynchronousService
        {
            /// <summary>
            /// Registered with no owner device, under the id whose answer GetControlParameters
            /// returns.
            /// </summary>
            public CurrentControlParameters()
                : base("GetCurrentControlParameters", null)
            {
            }

            protected override object[] DoExecute(params object[] arguments)
            {
                return new object[] { "<FromSubService/>" };
            }
        }
    }
}
