using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using ArchitectureLayer.Architecture.Attributes;
using ParametersManager.Valorizations.Attributes;
using DD.SysDev.Architecture;


namespace ATV32SystemServices.Identification
{
    /// <summary>
    /// This class implements the default service "UpdateTopologyFromPhysical" in order to update the Drive Identification
    /// parameters everytime the user refreshes the topology
    /// </summary>
    [DefaultServiceAttribute(true)]
    public class ATV32UpdateTopologyFromPhysical : DD.SysDev.System.UpdateTopologyFromPhysical
    {
        /// <summary>
        /// GetObject List Service Id
        /// </summary>
        private const string GET_OBJECT_LIST = "GetIdenticationObjectIds";

        /// <summary>
        /// Same service id as in IdentificationTools; both read identification objects by number.
        /// </summary>
        private const string GET_OBJECT = "ReadIdentificationObject";
        /// <summary>
        /// System Device Address
        /// </summary>
        private const byte SYSTEM_DEVICE_ADD = 0x01;
        /// <summary>
        /// Network port
        /// </summary>
        private const byte PORT_ID = 0x00;

        /// <summary>
        /// Set at the start of every UpdateTopologyData call. All the Get*, Update* and
        /// TestListOfVGPSupported helpers build paths from it, so they must run only after it is
        /// set.
        /// </summary>
        private string pathOfDriveIdentification;


        private const string PATH_CURRENT_DRIVE_IDENTIFICATION = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|" + 
                                                                "PRM#Drive_Identification|";



        private const string PATH_TEMP_DRIVE_IDENTIFICATION = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|" + 
                                                               "PRM#Drive_Identification|";



        #region Attributes Path
        /// <summary>
        /// Path of the Drive Version Attribute in the parameter model 
        /// </summary>
        private const string ATTRIBUTE_DRIVE_VERSION = "ATB#" + "Drive_Firmware Version";
        /// <summary>
        /// Receives the device version only in downgraded-compatibility mode, so that
        /// Drive_Firmware Version keeps the project value.
        /// </summary>
        private const string ATTRIBUTE_DISPLAYED_VERSION = "ATB#" + "Drive_Displayed Version";
        /// <summary>
        /// Path of the Drive Serial Number Attribute in the parameter model 
        /// </summary>
        private const string ATTRIBUTE_DRIVE_SERIAL_NUMBER = "ATB#" + "Drive_Product serial number";
        /// <summary>
        /// Path of the Drive Reference Attribute in the parameter model 
        /// </summary>
        private const string ATTRIBUTE_DRIVE_REFERENCE = "ATB#" + "Drive_Reference";
        /// <summary>
        /// Path of the Drive Vendor Name Attribute in the parameter model 
        /// </summary>
        private const string ATTRIBUTE_DRIVE_VENDOR_NAME = "ATB#" + "Drive_Vendor name";
        /// <summary>
        /// Path of the SPN Attribute in the parameter model 
        /// </summary>
        private const string ATTRIBUTE_DRIVE_SPN = "ATB#" + "Drive_SPN";
        /// <summary>
        /// Path of the SFE1 Attribute in the parameter model 
        /// </summary>
        private const string ATTRIBUTE_DRIVE_SFE1 = "ATB#" + "Drive_SFE1";
        /// <summary>
        /// Path of the SFE2 Attribute in the parameter model 
        /// </summary>
        private const string ATTRIBUTE_DRIVE_SFE2 = "ATB#" + "Drive_SFE2";
        /// <summary>
        /// Path of the SFE3 Attribute in the parameter model 
        /// </summary>
        private const string ATTRIBUTE_DRIVE_SFE3 = "ATB#" + "Drive_SFE3";
        /// <summary>
        /// Path of the SFE4 Attribute in the parameter model 
        /// </summary>
        private const string ATTRIBUTE_DRIVE_SFE4 = "ATB#" + "Drive_SFE4";
        /// <summary>
        /// Path of the VGP Attribute in the parameter model 
        /// </summary>
        private const string ATTRIBUTE_DRIVE_VGP = "ATB#" + "Drive_VGP";
        /// <summary>
        /// Path of the supported values of the VGP Attribute in the parameter model 
        /// </summary>
        private const string SUPPORTED_VGP = "ATB#" + "Drive_VGP" + "|" + "PPT#" + "SupportedValues";
        /// <summary>
        /// Path of the DTM specific parameter model 
        /// </summary>
        private const string EXTRADATAPM = "ATV32#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
        /// <summary>
        /// Path of the NCV Attribute in the parameter model 
        /// </summary>
        private const string ATTRIBUTE_DRIVE_NCV = "ATB#" + "Drive_NCV";
        /// <summary>
        /// Path of the VCAL Attribute in the parameter model 
        /// </summary>
        private const string ATTRIBUTE_DRIVE_VCAL = "ATB#" + "Drive_VCAL";
        /// <summary>
        /// Path of the PWVU Attribute in the parameter model 
        /// </summary>
        private const string ATTRIBUTE_DRIVE_PWVU = "ATB#" + "Drive_PWVU";
        /// <summary>
        /// Path of the CTVU Attribute in the parameter model 
        /// </summary>
        private const string ATTRIBUTE_DRIVE_CTVU = "ATB#" + "Drive_CTVU";
        /// <summary>
        /// Path of the C1CT Attribute in the parameter model 
        /// </summary>
        private const string ATTRIBUTE_DRIVE_C1CT = "ATB#" + "Drive_Internal Card 1 Info._C1CT";
        ///<summary>
        ///Path of the downgraded DTM compatibility version
        ///</summary>
        private const string DOWNGRADEDCOMPATH = "MDL#Environment|CFG#States|CFG#AdditionnalStates|CFG#CommunicationMode|" +
                                                "PRM#DowngradedCom|" + "ATB#value";
        /// <summary>
        /// control board version attribute
        /// </summary>
        private const string ATTRIBUTE_CONTROL_BOARD_VERSION = "ATB#" + "Drive_Internal Card 1 Info." + "Version";
        /// <summary>
        /// control board serial number attribute
        /// </summary>
        private const string ATTRIBUTE_CONTROL_BOARD_SERIAL_NUMBER = "ATB#" + "Drive_Internal Card 1 Info." + "Serial number";
        /// <summary>
        /// power Board version attribute
        /// </summary>
        private const string ATTRIBUTE_POWER_BOARD_VERSION = "ATB#" + "Drive_Internal Card 2 Info." + "Version";
        /// <summary>
        /// power Board Serial number attribute
        /// </summary>
        private const string ATTRIBUTE_POWER_BOARD_SERIAL_NUMBER = "ATB#" + "Drive_Internal Card 2 Info." + "Serial number";
        /// <summary>
        /// Option board O1CT attribute
        /// </summary>
        private const string ATTRIBUTE_OPTION_BOARD_O1CT = "ATB#" + "Drive_O1CT";
        /// <summary>
        /// Option Board Serial Number
        /// </summary>
        private const string ATTRIBUTE_OPTION_BOARD_SERIAL_NUMBER = "ATB#" + "Drive_Option Board.Serial Number";
        /// <summary>
        /// Option Board Version
        /// </summary>
        private const string ATTRIBUTE_OPTION_BOARD_VERSION = "ATB#" + "Drive_Option Board.Version";
        #endregion
        /// <summary>
        /// Action Id
        /// </summary>
        private const string ACTION_ID = "ReadObjectAction";

        #region Attributes
        /// <summary>
        /// Identification Tools reference,used for extracting specific identification data
        /// </summary>
        private readonly IdentificationTools identificationTools;
        /// <summary>
        /// Instance of CheckForTransfertCompability class.
        /// Instanciation of this class to check for a transfert data incompatibility to perform downloads, uploads or comparison
        /// </summary>
        private readonly ATV32DriveV1DeviceServices.Common.CheckForTransfertCompability checkForTransfertCompability;

        #endregion
        #region Read Object services attibutes
        /// <summary>
        /// Communication service ID
        /// </summary>
        private const string readObjectCommunicationServiceId = "IocReadObject";
        /// <summary>
        /// One object of two bytes in total. This matches the two-byte length check in
        /// GetMotorReferenceInformation.
        /// </summary>
        const byte nbObject = 1;
        const byte totalObjectsSize = 2;
        /// <summary>
        /// Device target address
        /// </summary>
        public const byte destinationAddress = 1;
        /// <summary>
        /// Port id
        /// </summary>
        public const byte portId = 0;

        #endregion
        #region ReadMotorReference services attibutes
        // Motor Reference service ID
        const string readMotorReferenceActionId = "ReadMotorReference";

        /// <summary>
        /// Resolved in the extra-data parameter model, not under the drive identification path.
        /// </summary>
        const string MPTSValueAttributePath = "MDL#Environment|CFG#MotorReferenceMapping|PRM#MPTS|ATB#value";
        const string systemDevicePath = "SystemDeviceModule#SystemDeviceModule.DD.SystemDevice";
        /// <summary>
        /// Prefixed with the kernel DomainId at lookup time. EXTRADATAPM instead carries a fixed
        /// domain prefix.
        /// </summary>
        const string extraDataPMPath = "SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
        #endregion

        /// <summary>
        /// The suffix of this value decides whether the forward-compatibility dialog may be shown.
        /// </summary>
        private const string currentUCPath = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#CurrentUC";

        /// <summary>
        /// The new version computed from the device
        /// </summary>
        private string newDeviceVersion = string.Empty;

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceOwner">The parent brick</param>
        public ATV32UpdateTopologyFromPhysical(IDeviceBrick serviceOwner)
            : base("UpdateTopologyFromPhysical", serviceOwner)
        {   //Instantiate the IdentificationTools member
            // The owner is cast to DeviceBrick, so an owner of any other type throws
            // InvalidCastException here.
            identificationTools = new IdentificationTools((DeviceBrick)serviceOwner, "UpdateTopologyFromPhysical");
            //Instantiate the ATV32DriveV1DeviceServices.Common.CheckForTransfertCompability class
            checkForTransfertCompability = new ATV32DriveV1DeviceServices.Common.CheckForTransfertCompability((DeviceBrick)serviceOwner, destinationAddress, "UpdateTopologyFromPhysical");
        }
        #endregion

        /// <summary>
        /// Method that executes and retrieves data
        /// </summary>
        /// <param name="updateTopoArguments">Input Parameter</param>
        /// <returns>
        /// <list type="bullet">
        /// <description> Returns true when successful else false</description> 
        /// </list>     
        /// </returns>
        public override bool UpdateTopologyData(object[] updateTopoArguments)
        {
            bool result = false;
            // Disconnect runs in the finally block only when the connect status was true. A failed
            // connect is never followed by a disconnect.
            object[] connectionResult = protocolsManager.Connect();
            // When the topology does not match, writes go to Drive_Temp, otherwise to
            // Drive_Current. The same flag decides whether the reference and VGP are overwritten.
            bool refreshTopologyData = !IsTopologyMatch;
            if (refreshTopologyData)
            {
                pathOfDriveIdentification = PATH_TEMP_DRIVE_IDENTIFICATION;
            }
            else
                pathOfDriveIdentification = PATH_CURRENT_DRIVE_IDENTIFICATION;
            if (connectionResult != null && connectionResult.Length != 0 && (bool)connectionResult[0])
            {
                try
                {
                    object[] getObjectResult = protocolsManager.ExecuteCommunicationService(GET_OBJECT_LIST,
                                    new object[] { SYSTEM_DEVICE_ADD, PORT_ID, ACTION_ID, (byte)1 });

                    // Check if the result is array of object
                    if (getObjectResult != null && getObjectResult.Length == 2 &&
                        ((bool)getObjectResult[0] && getObjectResult[1].GetType() == typeof(object[])))
                    {
                        object[] responseArray = (object[])getObjectResult[1];
                        // An empty object list stops here with false; the finally block still
                        // disconnects.
                        if (responseArray.Length == 0)
                            return false;

                        // Order matters: GetDeviceInformation sets newDeviceVersion, which
                        // GetDeviceVGPInformation writes in compatibility mode. Each &= evaluates
                        // its right side, so every read runs even after an earlier failure.
                        result = GetDeviceVendorName();
                        result &= GetDeviceInformation(refreshTopologyData);

                        result &= GetDeviceVGPInformation(refreshTopologyData);

                        result &= GetControlBoardInformation(refreshTopologyData);

                        // The power and option board readers always return true, so they never
                        // change the result.
                        result &= GetPowerBoardInformation(refreshTopologyData);

                        result &= GetOptionBoardInformation(refreshTopologyData);

                        int driveVGP;
                        // The motor reference is read only when every step succeeded and the
                        // stored VGP parses as an integer of at least 4. Its outcome is not part
                        // of the returned result.
                        if (result && int.TryParse(parametersManager.GetAttribute(pathOfDriveIdentification + ATTRIBUTE_DRIVE_VGP).AsString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out driveVGP) &&
                            (driveVGP >= 4))
                        {
                            GetMotorReferenceInformation();
                        }
                    }
                }
                finally
                {
                    protocolsManager.Disconnect();
                }
            }
            return result;
        }
        // Method to get motor reference and update mapping parameter from ReadMotorReference action
        private bool GetMotorReferenceInformation()
        {
            bool result = false;

            IAttribute MPTSValue;
            // Sent through the system device brick taken from the kernel, with the object number,
            // address, total size, object count, port and action, in that order.
            object[] response = kernel.ElementsProvider.GetElement<SystemDeviceBrick>(kernel.DomainId + "#" + systemDevicePath).ProtocolsManager.ExecuteCommunicationService(readObjectCommunicationServiceId,
                                        new object[] { (uint)0x25A7, destinationAddress, totalObjectsSize, nbObject, portId, readMotorReferenceActionId });

            // If the service processing succeeded
            if (response != null && response.Length > 1 && response[0] is bool && (bool)response[0])
            {
                ParametersManager.Architecture.ParametersManagerBrick extraDataParametersManager = kernel.ElementsProvider.GetElement<ParametersManager.Architecture.ParametersManagerBrick>(kernel.DomainId + "#" + extraDataPMPath);
                // Get Object value
                byte[] objectValue = response[1] as byte[];
                MPTSValue = extraDataParametersManager.GetElement(MPTSValueAttributePath) as IAttribute;
                // Only an exact two-byte value is accepted. The bytes combine big-endian: {0x01,
                // 0x2C} gives 300.
                if (MPTSValue != null && objectValue != null && objectValue.Length == 2)
                {
                    result = MPTSValue.ChangeFrom(this, (objectValue[0] << 8) + objectValue[1]);
                }
            }
            return result;
        }

        /// <summary>
        /// Get the firmware version from the read object service
        /// </summary>
        /// <param name="attributeName">The attribute name</param>
        /// <returns>the firmware version</returns>
        private string GetFirmwareVersion(string attributeName)
        {
            // Reads back what is stored in the project under the current identification path.
            // Gives an empty string when the attribute is missing.
            String result = string.Empty;
            IAttribute currentAttribute =
                        this.parametersManager.GetAttribute(
                        pathOfDriveIdentification + attributeName);
            if (currentAttribute != null)
                result = currentAttribute.AsString();

            return result;
        }


        /// <summary>
        /// This method gets from the device  the VGPVersion Value
        /// </summary>
        /// <returns>true if read is successful else false</returns>
        private bool GetDeviceVGPInformation(bool refreshTopologyData)
        {
            bool result = false;
            int index = 0;

            // A missing DowngradedCom attribute makes AsBoolean below throw
            // NullReferenceException.
            ParametersManager.Architecture.ParametersManagerBrick extraDataPM = kernel.ElementsProvider.GetElement<ParametersManager.Architecture.ParametersManagerBrick>(EXTRADATAPM);
            IAttribute currentState = (IAttribute)extraDataPM.GetElement(DOWNGRADEDCOMPATH);
            IAttribute firmwareCompat = (IAttribute)extraDataPM.GetElement(currentUCPath);
            //if the compatibility mode is activated
            bool compatibilityMode = currentState.AsBoolean();

            // Object 0x81 is read in both modes. Word 0 holds the VGP value.
            UInt16[] driveIdentification = GetUShortValues(0x81);
            if (!compatibilityMode)
            {
                // GetUShortValues never returns an empty array, so this passes even after a failed
                // read. In that case word 0 is 0.
                if (driveIdentification.Length != 0)
                {
                    // Without a refresh the VGP is only checked, and the project value stays as it
                    // is.
                    if (refreshTopologyData)
                    {
                        UInt16 currentDeviceVersionVGP = driveIdentification[index];
                        this.UpdateInformationToProject(ATTRIBUTE_DRIVE_VGP, currentDeviceVersionVGP);
                    }
                    result = true;
                }
            }
            else
            {
                Trace.WriteLineIf(firmwareCompat != null, " firmwareCompat : " + firmwareCompat?.AsString());
                // Compatibility mode goes on only for the two project-creation use cases. Any
                // other use case returns false, and that fails the whole update.
                if ((firmwareCompat != null) && ((firmwareCompat.AsString().EndsWith("CreateProjectOnlineAction")) || (firmwareCompat.AsString().EndsWith("LoadFromDeviceCreateProjectAction"))))
                {

                    if (refreshTopologyData)
                    {
                        UInt16 VGPAvailable = 0;
                        // The supported/unsupported result is not used. The project gets the
                        // highest supported VGP, not the device value. Example: supported
                        // {"2","3","4"} with device VGP 6 writes 4.
                        this.TestListOfVGPSupported(driveIdentification[index], out VGPAvailable);
                        this.UpdateInformationToProject(ATTRIBUTE_DRIVE_VGP, VGPAvailable);
                        Trace.WriteLineIf(firmwareCompat != null,
                            " firmwareCompat : " + newDeviceVersion + " VGPVersion : " + VGPAvailable);
                        // newDeviceVersion is set by GetDeviceInformation earlier in the same
                        // update. It stays empty if that call did not take its downgraded branch.
                        this.UpdateInformationToProject(ATTRIBUTE_DISPLAYED_VERSION, newDeviceVersion);
                    }
                    // The dialog is shown even when no refresh happened. The user's answer becomes
                    // the result of this step.
                    result = identificationTools.DisplayForwardCompatibilityMessage(this.GetFirmwareVersion(ATTRIBUTE_DISPLAYED_VERSION), this.GetFirmwareVersion(ATTRIBUTE_DRIVE_VERSION));
                }
                else { result = false; }

            }

            return result;

        }

        /// <summary>
        /// this function will compare VGPversion with the range of supported VGP. it will provide the maximal value of VGP
        /// </summary>
        /// <param name="vgpValue">the vgp value which must be verified</param>
        /// <param name="maxValueVGPSupported">the max value of vgp </param>
        /// <returns> true if requested VGP is supported or false otherwise </returns>
        private bool TestListOfVGPSupported(UInt16 vgpValue, out UInt16 maxValueVGPSupported)
        {
            bool response = false;
            UInt16 currentSupportedVGP;
            maxValueVGPSupported = 0;

            IAttribute currentAttributeList = this.systemDevice.ParametersManager.GetAttribute(
                       pathOfDriveIdentification + SUPPORTED_VGP);

            //if the list of value of driveVGP is not null
            if (currentAttributeList != null)
            {
                // Assumes the supported values are a List<string>; any other type throws
                // InvalidCastException.
                List<string> supportedValues = (List<string>)currentAttributeList.AsObject();

                foreach (string supportedValue in supportedValues)
                {
                    // An entry that fails to parse yields 0, so it can never raise the maximum.
                    UInt16.TryParse(supportedValue, out currentSupportedVGP);
                    if (currentSupportedVGP > maxValueVGPSupported)
                    {
                        maxValueVGPSupported = currentSupportedVGP;
                    }
                }
            }

            // When the list is missing the maximum stays 0, and only a VGP value of 0 is reported
            // as supported.
            if (maxValueVGPSupported >= vgpValue)
                response = true;
            else
                response = false;

            return response;
        }

        /// <summary>
        /// This method gets from the device  the Device Identification Value like :SPN,
        /// SFE,SPE,NCV
        /// </summary>
        /// <returns>true if read is successful else false</returns>
        private bool GetDeviceInformation(bool refreshTopologyData)
        {
            bool result = false;
            // These are the same positions as VSPE_INDEX and C1N1_INDEX in IdentificationTools.
            int firmwareVersionIndex = 2;
            int deviceSerialNumberIndex = 7;

            if (refreshTopologyData)
            {
                // The reference is read only on a refresh. Version and serial number are written
                // on every call.
                string deviceReference = identificationTools.GetDriveReference();
                this.UpdateInformationToProject(ATTRIBUTE_DRIVE_REFERENCE, deviceReference);
            }


            UInt16[] identificationIntValues = GetUShortValues(0x80);

            // Needs exactly 16 words (32 bytes). Otherwise nothing is written and the step fails.
            if (identificationIntValues.Length == 0x10)
            {
                // Uses the high-byte-only formatter, so the text always ends in "IEXX".
                String deviceVersion = identificationTools.FormatFirmwareVersionToString(identificationIntValues[firmwareVersionIndex]);

                // In downgraded mode the device version goes to Displayed Version and is kept for
                // the VGP step, so the project firmware version is left unchanged.
                if (!((IAttribute)this.kernel.ElementsProvider.GetElement<ParametersManager.Architecture.ParametersManagerBrick>(EXTRADATAPM).GetElement(DOWNGRADEDCOMPATH)).AsBoolean())
                {
                    this.UpdateInformationToProject(ATTRIBUTE_DRIVE_VERSION, deviceVersion);
                }
                else
                {
                    this.UpdateInformationToProject(ATTRIBUTE_DISPLAYED_VERSION, deviceVersion);
                    newDeviceVersion = deviceVersion;
                }

                // With first index 7 the serial number comes from words 8, 9 and 10. Word 7 itself
                // is not read.
                string deviceSerialNumber =
                             FormatSerialNumberToString(deviceSerialNumberIndex, identificationIntValues);

                this.UpdateInformationToProject(ATTRIBUTE_DRIVE_SERIAL_NUMBER, deviceSerialNumber);


                result = true;
            }


            return result;

        }

        /// <summary>
        /// This method gets from the device the control board Information
        /// </summary>
        /// <returns>true if read is successful else false</returns>
        private bool GetControlBoardInformation(bool refreshTopologyData)
        {
            bool result = false;

            UInt16[] identificationIntValues = GetUShortValues(0x82);

            // Needs exactly 14 words. The serial number comes from words 6 to 8, and the version
            // from word 2 in the full "IEhh" form.
            if (identificationIntValues.Length == 14)
            {
                string serialNumber = FormatSerialNumberToString(5, identificationIntValues);
                this.UpdateInformationToProject(ATTRIBUTE_CONTROL_BOARD_SERIAL_NUMBER, serialNumber);

                string version = identificationTools.FormatVersionToString(identificationIntValues[2]);
                this.UpdateInformationToProject(ATTRIBUTE_CONTROL_BOARD_VERSION, version);
                result = true;
            }


            return result;
        }


        /// <summary>
        /// This method gets from the device the Option board Information
        /// </summary>
        /// <returns>always true</returns>
        private bool GetOptionBoardInformation(bool refreshTopologyData)
        {
            UInt16[] identificationIntValues = GetUShortValues(0x85);

            // Needs exactly 9 words. Word 0 is always written. When it is 0, the serial number and
            // version are not written and keep their earlier values.
            if (identificationIntValues.Length == 9)
            {
                string O1CT = identificationIntValues[0].ToString();
                this.UpdateInformationToProject(ATTRIBUTE_OPTION_BOARD_O1CT, O1CT);
                if (identificationIntValues[0] != 0)
                {
                    string serialNumber = FormatSerialNumberToString(5, identificationIntValues);
                    this.UpdateInformationToProject(ATTRIBUTE_OPTION_BOARD_SERIAL_NUMBER, serialNumber);


                    string version = identificationTools.FormatVersionToString(identificationIntValues[2]);

                    this.UpdateInformationToProject(ATTRIBUTE_OPTION_BOARD_VERSION, version);
                }
            }
            return true;
        }

        /// <summary>
        /// This method gets from the device the power board Information
        /// </summary>
        /// <returns>always true</returns>
        private bool GetPowerBoardInformation(bool refreshTopologyData)
        {
            UInt16[] identificationIntValues = GetUShortValues(0x83);

            if (identificationIntValues.Length == 14)
            {
                string serialNumber = FormatSerialNumberToString(5, identificationIntValues);
                this.UpdateInformationToProject(ATTRIBUTE_POWER_BOARD_SERIAL_NUMBER, serialNumber);

                string version = identificationTools.FormatVersionToString(identificationIntValues[2]);
                this.UpdateInformationToProject(ATTRIBUTE_POWER_BOARD_VERSION, version);
            }
            return true;
        }



        /// <summary>
        /// This method gets from the device the Device Indentification Vendor name
        /// </summary>
        /// <returns>true if the read is successful else false</returns>
        private bool GetDeviceVendorName()
        {
            bool result = false;
            // Reads identification object 0x00.
            object[] tryResult = protocolsManager.ExecuteCommunicationService(GET_OBJECT,
                                    new object[] { SYSTEM_DEVICE_ADD, PORT_ID, ACTION_ID, (byte)0x00, (byte)0x01 });

            if (tryResult != null && tryResult.Length == 2 && (bool)tryResult[0])
            {
                // Check if the response object is an array byte
                if (tryResult[1].GetType() == typeof(object[]))
                {
                    string vendorName;
                    try
                    {
                        object[] identificationObject = (object[])tryResult[1];
                        vendorName = Encoding.ASCII.GetString((byte[])identificationObject[1]);
                        result = true;
                    }
                    catch (Exception)
                    {
                        vendorName = "";
                        result = false;
                    }
                    // Update vendor name information to project
                    this.UpdateInformationToProject(ATTRIBUTE_DRIVE_VENDOR_NAME, vendorName);
                }
            }

            return result;
        }


        /// <summary>
        /// This method creates the information in the project to get it from an another
        /// service module.
        /// </summary>
        /// <param name="attributeName">Is the attribute name to update</param>
        /// <param name="value">Is the new value of the attribute</param>
        private void UpdateInformationToProject(String attributeName, Object value)
        {

            IAttribute currentAttribute =
                        this.parametersManager.GetAttribute(
                        pathOfDriveIdentification + attributeName);

            // A missing attribute is skipped silently, and the ChangeFrom result is discarded.
            if (currentAttribute != null)
                currentAttribute.ChangeFrom(this, value);
        }

        /// <summary>
        /// Gets the Ushort values from the request
        /// </summary>
        /// <param name="address">address index</param>
        /// <returns>The UShort Values</returns>
        private UInt16[] GetUShortValues(byte address)
        {
            // Same contract as in IdentificationTools: the array is never null, and a failed read
            // gives one zero word. This version uses this service's own connected
            // protocolsManager.
            UInt16[] identificationIntValues = null;

            object[] result = protocolsManager.ExecuteCommunicationService(GET_OBJECT,
                                new object[] { SYSTEM_DEVICE_ADD, PORT_ID, ACTION_ID, address, (byte)0x01 });

            if (result != null && result.Length == 2 && (bool)result[0])
            {
                // Check if the response object is an array byte
                if (result[1].GetType() == typeof(object[]))
                {
                    try
                    {
                        object[] identificationObject = (object[])result[1];
                        identificationIntValues = identificationTools.ByteToShort((byte[])identificationObject[1]);
                    }
                    catch (Exception)
                    {
                        identificationIntValues = new ushort[1];
                    }
                }
            }

            if (identificationIntValues == null)
                identificationIntValues = new ushort[1];
            return identificationIntValues;
        }




        /// <summary>
        /// calculate serial number
        /// </summary>
        /// <param name="firstIndex">The index of the first serial number value</param>
        /// <param name="productIdentificationValues">The array containing drive identification values</param>
        /// <returns>the serial number of the drive</returns>
        public string FormatSerialNumberToString(int firstIndex, ushort[] productIdentificationValues)
        {
            //SN:XX X fU Fn FU FF FF FF
            int yearIndex = firstIndex + 1;
            // Reads words firstIndex+1 to firstIndex+3, so the array needs at least firstIndex+4
            // entries, or IndexOutOfRangeException is thrown.
            int weekIndex = yearIndex + 1;
            int serialNumberMidIndex = weekIndex + 1;

            // Example: year word 0x0009, week word 0x1234 and mid word 0x5678 give "XX X9 12 345
            // 678". Only the low nibble of the year word is used.
            StringBuilder serialNumberString = new StringBuilder();

            serialNumberString.Append("XX");

            serialNumberString.Append(' ');

            serialNumberString.Append("X");
            byte snlsbfU = (byte)(identificationTools.GetLeastSignificantByte(productIdentificationValues[yearIndex]) & 0x0F);
            serialNumberString.Append(snlsbfU.ToString("X"));

            serialNumberString.Append(' ');

            byte snmsbfn = identificationTools.GetMostSignificantByte(productIdentificationValues[weekIndex]);
            byte snmsbfnmsb = (byte)((snmsbfn >> 4) & 0x0F);
            byte snmsbfnlsb = (byte)(snmsbfn & 0x0F);
            serialNumberString.Append(snmsbfnmsb.ToString("X"));
            serialNumberString.Append(snmsbfnlsb.ToString("X"));

            serialNumberString.Append(' ');

            byte snFnlsb = identificationTools.GetLeastSignificantByte(productIdentificationValues[weekIndex]);
            byte snFnmsb = (byte)((snFnlsb >> 4) & 0x0F);
            byte snFnlsblsb = (byte)(snFnlsb & 0x0F);
            serialNumberString.Append(snFnmsb.ToString("X"));
            serialNumberString.Append(snFnlsblsb.ToString("X"));

            byte snFUmsb = identificationTools.GetMostSignificantByte(productIdentificationValues[serialNumberMidIndex]);
            byte snFUlsb = (byte)((snFUmsb >> 4) & 0x0F);
            serialNumberString.Append(snFUlsb.ToString("X"));

            serialNumberString.Append(' ');

            byte snFFmsb = (byte)(snFUmsb & 0x0F);
            byte snFUlsblsb = identificationTools.GetLeastSignificantByte(productIdentificationValues[serialNumberMidIndex]);
            byte snFFlsb = (byte)((snFUlsblsb >> 4) & 0x0F);
            byte snFFlsblsb = (byte)(snFUlsblsb & 0x0F);
            serialNumberString.Append(snFFmsb.ToString("X"));
            serialNumberString.Append(snFFlsb.ToString("X"));
            serialNumberString.Append(snFFlsblsb.ToString("X"));

            return serialNumberString.ToString();
        }

    }
}
