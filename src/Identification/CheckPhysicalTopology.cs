/*
 * Checks whether the connected drive's compatibility data fits either a relayed sub-device or the
 * versions listed in the device model. The drive's words are read first. When the owner has
 * sub-devices, only the first one is compared: words 0, 1, 2, 3, 8 and 15 must be equal, and words
 * 13 and 14 decide the downgraded and compatibility attributes in the extra-data model. Without
 * sub-devices, the highest supported value from the model is compared with words 13 and 14
 * instead. The result is { result, modeIsConnectedMode }; Error1006 is shown only when a
 * sub-device check fails, and Error1001 when the connection cannot be made.
 */
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using DD.FM.Architecture;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using Kernel.Library.Architecture;
using ParametersManager.Valorizations.Attributes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ATV32DriveV1DeviceServices.Common;
using ParametersManager.Architecture;

namespace ATV32SystemServices.Identification
{
    /// <summary>
    /// This service is called to check the compatibility of the connected device with the ATV32
    /// </summary>
    [DefaultService(true)]
    class CheckPhysicalTopology : SynchronousService
    {
        #region ServiceID

        /// <summary>
        /// Service ID of CheckPhysicalTopology.
        /// </summary>
        private const string SERVICE_ID = "CheckPhysicalTopology";

        #endregion

        #region Variables

        /// <summary>
        /// Reference on the sytem device model of apTV32.
        /// </summary>
        private readonly DeviceBrick deviceBrick;
        /// <summary>
        ///  CheckForTransfertCompability
        /// </summary>
        readonly CheckForTransfertCompability transfertCompatibility;

        /// <summary>
        /// Created in the constructor with the owner and this service's id.
        /// </summary>
        readonly IdentificationTools identificationTools;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor of SystemDeviceBrick
        /// </summary>
        /// <param name="serviceOwner">The owner of this service.</param>
        public CheckPhysicalTopology(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            // The owner must be a SystemDeviceBrick, or the cast throws InvalidCastException.
            deviceBrick = (SystemDeviceBrick)serviceOwner;
            // Its deviceToUpload is pointed at the sub-device in DoExecute before the device data
            // is read.
            transfertCompatibility = new CheckForTransfertCompability(deviceBrick, (byte)1, CheckPhysicalTopology.SERVICE_ID);
            identificationTools = new IdentificationTools(this.deviceBrick, CheckPhysicalTopology.SERVICE_ID);
        }

        #endregion

        #region Constants

        /// <summary>
        /// Path to SUPPORTED_VGP.
        /// </summary>
        private const string SUPPORTED_VGP = "MDL#Topology|" + "CFG#System_Temp|" +
        "CFG#Drive_Temp|" + "PRM#Drive_Identification|" + "ATB#Drive_VGP|" + "PPT#SupportedValues";
        #endregion

        #region Functions Path
        private const string cFunctionManagerBrickPath = "{0}#FunctionModule#FunctionModule.DD.UserFunctions";
        private FunctionsManagerBrick functionManager;
        #endregion Functions Path

        #region Extra Data Attributes
        /// <summary>
        /// Parameter model that holds the three attributes whose paths follow. TestDeviceVGP and
        /// TestListOfVGPSupported write those attributes.
        /// </summary>
        private const string EXTRADATAPM = "ATV32#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";

        private const string DOWNGRADEDCOMPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|" + "PRM#DowngradedCom|ATB#value";
        private const string DOWNGRADEDMODEPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|" + "PRM#DowngradedMode|ATB#value";
        private const string COMPATIBILITYMODEPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|" + "PRM#CompatibilityMode|ATB#value";


        #endregion Extra Data Attributes
        #region Extra Data

        /// <summary>
        /// Values written to the DowngradedMode attribute.
        /// </summary>
        private const string _DRIVE_LESS_MODE = "DRIVE_LESS";
        private const string _DOWNLOAD_ONLY_MODE = "DOWNLOAD_ONLY";
        private const string _DRIVE_SUP_MODE = "DRIVE_SUP";
        private const string _NONE_MODE = "NONE";

        /// <summary>
        /// Values written to the CompatibilityMode attribute. _DRIVE_SUPR_CMPT_MODE has the same
        /// text as _DRIVE_SUP_MODE but goes to the other attribute.
        /// </summary>
        private const string _NUTRAL_CMPT_MODE = "NUTRAL";
        private const string _DRIVE_SUPR_CMPT_MODE = "DRIVE_SUP";
        private const string _DRIVE_LESS_CMPT_MODE = "DRIVE_LESS";
        private const string _DRIVE_INCONST_CMPT_MODE = "DRIVE_INCONSISTENT";
        private const string _DEVICE_INCONST_CMPT_MODE = "DEVICE_INCONSISTENT";

        #endregion Extra Data
        #region Overridden methods

        /// <summary>
        /// Executes the service.
        /// </summary>
        /// <param name="arguments">No argument needed.</param>
        /// <returns>The identification result.</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            bool result = true;
            bool modeIsConnectedMode = false;
            // These arrays are only placeholders; the Get...CompatData methods replace them by
            // reference.
            ushort[] driveCompatData = new ushort[transfertCompatibility.COMPATIBILITYCOUNT];
            ushort[] deviceCompatData = new ushort[transfertCompatibility.COMPATIBILITYCOUNT];

            this.functionManager = this.kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(string.Format(cFunctionManagerBrickPath, this.kernel.DomainId));
            object[] operationResult = deviceBrick.protocolsManager.Connect();

            if ((operationResult != null) && (operationResult.Length > 1) && ((bool)operationResult[0] == true))
            {
                try
                {
                    // Each later test is chained with &&, so once a step fails, no further step
                    // runs.
                    result = result && GetDriveCompatData(ref driveCompatData);
                    if (deviceBrick.SubDevices.Count != 0)
                    {
                        Trace.WriteLine("Result in the if part : TestListOfvGPsupported: before " + result.ToString());
                        modeIsConnectedMode = true;
                        // The loop breaks after the first sub-device, so only that one is checked.
                        foreach (IDeviceBrick relayedDevice in deviceBrick.SubDevices.Values)
                        {
                            // Adjust transfertCompatibility device to use
                            transfertCompatibility.deviceToUpload = (DeviceBrick)relayedDevice;
                            result = result && GetDeviceCompatData(ref deviceCompatData);
                            result = result && TestCompatibilityData(deviceCompatData, driveCompatData);
                            result = result && TestDeviceVGP(deviceCompatData, driveCompatData);
                            break;
                        }
                        Trace.WriteLine("Result in the if part : TestListOfvGPsupported: " + result.ToString());
                    }
                    else
                    {
                        Trace.WriteLine("Result in the else part : TestListOfvGPsupported: before " + result.ToString());
                        result = result && TestListOfVGPSupported(driveCompatData);
                        Trace.WriteLine("Result in the else part : TestListOfvGPsupported: " + result.ToString());
                    }
                    deviceBrick.protocolsManager.Disconnect();
                    // In the no-sub-device branch, failures show Error1014 inside
                    // TestListOfVGPSupported instead.
                    if (!result&&modeIsConnectedMode)
                    {
                        if (this.functionManager != null)
                        {
                            functionManager.DisplayComplexDialogBoxNoBorder("ErrorMessageDisplayPanel", new object[] { "Error1006" });
                        }
                    
                    }

                }
                finally
                {
                    deviceBrick.protocolsManager.Disconnect();
                }
            }
            else
            {
                result = false;
                if (this.kernel != null)
                {
                    this.functionManager = this.kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(string.Format(cFunctionManagerBrickPath, this.kernel.DomainId));
                }
                if (this.functionManager != null)
                {
                    this.functionManager.DisplayComplexDialogBoxNoBorder("ErrorMessageDisplayPanel", new object[] { "Error1001" });
                }
            }
            return new object[] { result, modeIsConnectedMode };
        }

        /// <summary>
        /// Always returns true; its effect is the three attributes, which are first reset to false,
        /// NONE and NUTRAL.
        /// </summary>
        private bool TestDeviceVGP(ushort[] deviceCompatData, ushort[] driveCompatData)
        {
            bool res = true;
            ParametersManagerBrick extraParameters = kernel.ElementsProvider.GetElement<ParametersManagerBrick>(EXTRADATAPM);
            IAttribute extraDowngraded = (IAttribute)extraParameters.GetElement(DOWNGRADEDCOMPATH);
            extraDowngraded.ChangeFrom(this, false);   
            IAttribute extraDowngradedMode = (IAttribute)extraParameters.GetElement(DOWNGRADEDMODEPATH);
            extraDowngradedMode.ChangeFromString(this, _NONE_MODE);
            IAttribute extraMode = (IAttribute)extraParameters.GetElement(COMPATIBILITYMODEPATH);
            extraMode.ChangeFromString(this, _NUTRAL_CMPT_MODE);
        
            // Example with drive words 13=5 and 14=3: a device word 13 of 4 gives DRIVE_SUP.
            // Device words 13=6 and 14=4 give DRIVE_LESS, and a device word 14 of 6 gives
            // DEVICE_INCONSISTENT instead. A device word 13 of 2 gives DOWNLOAD_ONLY, and because
            // 5 > 2, DRIVE_INCONSISTENT. A device word 13 of 5 leaves the neutral values.
            if (deviceCompatData[13] > driveCompatData[13])
            {
                extraDowngraded.ChangeFrom(this, true);
                extraDowngradedMode.ChangeFromString(this, _DRIVE_LESS_MODE);
                extraMode.ChangeFromString(this, _DRIVE_LESS_CMPT_MODE);
                // drive64Mode: device matching mode impossible
                if (deviceCompatData[14] > driveCompatData[13])
                {
                    extraMode.ChangeFromString(this, _DEVICE_INCONST_CMPT_MODE);
                    return res;
                }
            }
            else if (deviceCompatData[13] < driveCompatData[14])
            {
                extraDowngraded.ChangeFrom(this, true);
                extraDowngradedMode.ChangeFromString(this, _DOWNLOAD_ONLY_MODE);
                // drive64Mode: device matching mode impossible
                if (driveCompatData[13] > deviceCompatData[13])
                {
                    extraMode.ChangeFromString(this, _DRIVE_INCONST_CMPT_MODE);
                    return res;
                }
            }
            else if ((deviceCompatData[13] < driveCompatData[13]) &&
                     (deviceCompatData[13] >= driveCompatData[14]))
            {
                extraDowngraded.ChangeFrom(this, true);
                extraDowngradedMode.ChangeFromString(this, _DRIVE_SUP_MODE);
                extraMode.ChangeFromString(this, _DRIVE_SUPR_CMPT_MODE);
            }
            return res;
        }



        /// <summary>
        /// Both arrays need at least 16 words. The loop does not stop early, and any difference
        /// gives false.
        /// </summary>
        private bool TestCompatibilityData(ushort[] deviceCompatData, ushort[] driveCompatData)
        {
            bool res = true;
            ushort[] comparedWordIndexes = {0,1,2,3,8,15};
            for (byte i = 0; i < 6; i++)
            {
                if (deviceCompatData[comparedWordIndexes[i]] != driveCompatData[comparedWordIndexes[i]])
                {
                    res = false;
                }
            }
            return res;
        }

        /// <summary>
        /// Uses the highest supported value from the model. An entry that does not parse counts as
        /// 0. It is accepted if it is &gt;= drive word 13, accepted in DRIVE_SUP downgraded mode if
        /// it is &gt;= word 14, and otherwise error 1014 is shown and false returned. It resets the
        /// downgraded flag and mode to false/NONE first so no earlier result survives.
        /// </summary>
        private bool TestListOfVGPSupported(ushort[] driveCompatData)
        {
            // Example: supported values ["3","7","x"] give 7. With drive words 13=8 and 14=6, the
            // value is accepted in DRIVE_SUP mode.
            bool res = false;
            ushort currentVGP = 0;
            ushort vgpValue;
            ParametersManagerBrick extraData = kernel.ElementsProvider.GetElement<ParametersManagerBrick>(EXTRADATAPM);
            ((IAttribute)extraData.GetElement(DOWNGRADEDCOMPATH)).ChangeFrom(this, false);
            ((IAttribute)extraData.GetElement(DOWNGRADEDMODEPATH)).ChangeFromString(this, _NONE_MODE);
            // Cast straight to List<string>, so the model must store the supported values that
            // way.
            List<string> deviceSupportedVGPList = (List<string>)deviceBrick.ParametersManager.GetAttribute(SUPPORTED_VGP).AsObject();
            foreach (string vgp in deviceSupportedVGPList)
            {
                ushort.TryParse(vgp, out vgpValue);
                if (vgpValue > currentVGP)
                {
                    currentVGP = vgpValue;
                }
            }
            if (currentVGP >= driveCompatData[13])
            {
                res = true;
            }
            else if (currentVGP >= driveCompatData[14])
            {

                res = true;
                ParametersManagerBrick extraParameters = kernel.ElementsProvider.GetElement<ParametersManagerBrick>(EXTRADATAPM);
                IAttribute extraDowngraded = (IAttribute)extraParameters.GetElement(DOWNGRADEDCOMPATH);
                extraDowngraded.ChangeFrom(this, true);
                IAttribute extraDowngradedMode = (IAttribute)extraParameters.GetElement(DOWNGRADEDMODEPATH);
                extraDowngradedMode.ChangeFromString(this, _DRIVE_SUP_MODE);
            }
            else
            {
                if (this.kernel != null)
                {
                    this.functionManager = this.kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(string.Format(cFunctionManagerBrickPath, this.kernel.DomainId));
                }
                if (this.functionManager != null)
                {
                    // The error panel receives the code along with a download-link resource.
                    this.functionManager.DisplayComplexDialogBoxNoBorder("ErrorMessageDisplayPanel", new object[] { "Error1014", ATV32SystemServices.Properties.Resources.ZALLANEXWEBSITEDOWNLOADLINK });
                }
            }
            return res;
        }

        /// <summary>
        /// Read drive compatibility data.
        /// </summary>
        /// <param name="driveCompatData">Reading result.</param>
        /// <returns>Execution result: success or not.</returns>
        private bool GetDriveCompatData(ref ushort[] driveCompatData)
        {
            bool executionResult = false;
            driveCompatData = this.transfertCompatibility.GetDriveCompatibilityDatas();
            if ((driveCompatData != null) && (driveCompatData.Length == transfertCompatibility.COMPATIBILITYCOUNT))
            {
                executionResult = true;
            }
            
            return executionResult;
        }

        /// <summary>
        /// Read drive compatibility data.
        /// </summary>
        /// <param name="deviceCompatData">Reading result.</param>
        /// <returns>Execution result: success or not.</returns>
        private bool GetDeviceCompatData(ref ushort[] deviceCompatData)
        {
            bool executionResult = false;
         
            deviceCompatData = this.transfertCompatibility.GetDeviceCompatibilityDatas();
            if ((deviceCompatData!= null) && (deviceCompatData.Length == transfertCompatibility.COMPATIBILITYCOUNT))
            {
                executionResult = true;
            }
            return executionResult;
        }
        #endregion
    }
}
