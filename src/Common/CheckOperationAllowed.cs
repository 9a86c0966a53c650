/*
 * Decides whether a Save, Upload, Download or Connect request may go ahead and returns the answer
 * as a one-element object array. Save requests are judged from local scope and motor-state
 * attributes without using the link. The other requests open a connection and, under the protocol
 * lock, read the drive status word and the LFT value. If the drive is in fault, the user is asked
 * through a dialog, and the link is disconnected once it was opened. Before connecting, a mismatch
 * between the drive's RAM address parameters and the user's connection settings can be offered for
 * correction. The status flags and valueLFT are fields that the read methods fill and that
 * CheckDriveInFault and DoExecute consume within the same call.
 */
namespace ATV32SystemServices.Common
{
    using System;
    using System.Text;
    using System.Xml;
    using ArchitectureLayer;
    using ArchitectureLayer.Services;
    using DD.FM.Architecture;
    using DD.ProtMgr.Architecture;
    using DD.SysDev.Architecture;
    using ParametersManager.Architecture;
    using ParametersManager.Valorizations.Attributes;
    using ParametersManager.Valorizations.Configurations;
    using ParametersManager.Valorizations.Model;
    using Tools.Xml;
    using ATV32SystemServices.Common.DriveInFaultDialogBox;

    public class CheckOperationAllowed : SynchronousService
    {
        /// <summary>
        /// Owner cast in the constructor; its protocols manager, parameter managers and function
        /// manager back every device access in this class.
        /// </summary>
        private SystemDeviceBrick systemDevice;

        private const string DOWNLOAD_OPERATION = "Download";
        private const string UPLOAD_OPERATION = "Upload";
        private const string CONNECT_OPERATION = "Connect";

        /// <summary>
        /// Set to the single sub-device while ReadDriveStatus queries the function block state.
        /// </summary>
        private IDeviceBrick currentDevice;

        // Fields
        private const string SERVICE_ID = "CheckOperationAllowed";
                /// <summary>
                /// Action identifier passed with both the object read and the object write this
                /// class issues.
                /// </summary>
                private const string ACTION_ID = "DriveFaultStatus";
        private const string _WriteObjectCommunicationServiceId = "IocWriteObject";
        private const string _ReadObjectCommunicationServiceId = "IocReadObject";

        // Fields
        private IProtocolsManagerPort protocolsManager;
        private IAttribute fbstValueAttrib;
        /// <summary>
        /// These flags are overwritten by each successful ReadDriveStatus and then consulted by
        /// DoExecute and CheckDriveInFault in the same call.
        /// </summary>
        private bool isDriveInFault;
        private bool isMotorRunning;
        private bool isCurrentInjected;
        private bool isFunctionBlockRunning;
        private IModel deviceModel;
        /// <summary>
        /// Last value read by ReadLFTParameter, decoded big-endian from two bytes;
        /// CheckDriveInFault compares it with 3 and 77.
        /// </summary>
        private ushort valueLFT;
        private const string SaveRequest = "SaveRequest";
        /// <summary>
        /// Completed with the kernel's DomainId to locate the functions manager that shows the
        /// error dialogs.
        /// </summary>
        private const string cFunctionManagerBrickPath = "{0}#FunctionModule#FunctionModule.DD.UserFunctions";

        // constructor
        public CheckOperationAllowed(IDeviceBrick serviceOwner) : base(SERVICE_ID, serviceOwner)
        {
            // Direct cast, so an owner that is not a SystemDeviceBrick throws InvalidCastException
            // at construction.
            systemDevice = (SystemDeviceBrick)serviceOwner;
            protocolsManager = systemDevice.protocolsManager;
            this.deviceModel = systemDevice.ParametersManager.GetModel("DeviceParameters");
        }

        // overriden method
        protected override object[] DoExecute(params object[] arguments)
        {
            // Starts as false, so every failure path that does not assign it returns a refusal.
            object[] result = new object[] {false};
            bool allowed = false;
            // The first argument must be the operation name as a string; names other than the
            // known ones reach the default case and are refused.
            string operation = (string) arguments[0];
            // May be null; every dialog call below checks for that, so errors are then not shown
            // to the user.
            FunctionsManagerBrick functionsManagerBrick = kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(string.Format(cFunctionManagerBrickPath, kernel.DomainId));
            // Save requests are decided locally and return before any address check or connection
            // attempt.
            if (operation.Equals(SaveRequest))
            {
                result[0] = CheckSaveOperationAllowed();
                return result;
            }
            // Runs before Connect, so any connection info rewritten through the mismatch dialog is
            // already set when Connect is called.
            if (systemDevice.IsPS3FDT() && systemDevice.TopologyCreated)
            {
                CheckComSettings();
            }
            // Connect must return at least two elements with a boolean first; a null or shorter
            // answer shows Error1001 and leaves the result false.
            object[] connectionResult = protocolsManager.Connect();
            if ((connectionResult != null) && (connectionResult.Length > 1))
            {
                if ((bool) connectionResult[0])
                {
                    // The finally block calls Disconnect for every case once the connection
                    // succeeded, including when a read or dialog throws.
                    try
                    {
                        switch (operation)
                        {
                            case UPLOAD_OPERATION:
                            case CONNECT_OPERATION:
                                // Both reads must succeed; because of short-circuit evaluation the
                                // LFT value is not read when the status read fails.
                                if (!ReadDriveStatus() || !ReadLFTParameter())
                                {
                                    if (functionsManagerBrick != null)
                                    {
                                        functionsManagerBrick.DisplayComplexDialogBoxNoBorder("ErrorMessageDisplayPanel", "Error1001");
                                    }
                                    allowed = false;
                                }
                                else
                                {
                                    // Status and LFT are now current, so the fault check can
                                    // decide and, if needed, prompt the user.
                                    allowed = CheckDriveInFault(operation);
                                }
                                break;

                            case DOWNLOAD_OPERATION:
                                if (!ReadDriveStatus() || !ReadLFTParameter())
                                {
                                    if (functionsManagerBrick != null)
                                    {
                                        functionsManagerBrick.DisplayComplexDialogBoxNoBorder("ErrorMessageDisplayPanel", "Error1001");
                                    }
                                    allowed = false;
                                }
                                else
                                {
                                    allowed = CheckDriveInFault(operation);
                                    // Download also refuses while the motor runs, current is
                                    // injected or a function block runs, even after the user chose
                                    // to continue in the fault dialog.
                                    if (allowed && (this.isMotorRunning || this.isCurrentInjected || this.isFunctionBlockRunning))
                                    {
                                        // The Error1031 dialog is not shown when the protocol
                                        // reports a timeout, but the refusal still applies.
                                        if (!this.protocolsManager.IsInTimeout() && (functionsManagerBrick != null))
                                        {
                                            functionsManagerBrick.DisplayComplexDialogBoxNoBorder("ErrorMessageDisplayPanel", "Error1031");
                                        }
                                        allowed = false;
                                    }
                                }
                                break;

                            default:
                                allowed = false;
                                break;
                        }
                    }
                    finally
                    {
                        protocolsManager.Disconnect();
                    }
                }
                else if (functionsManagerBrick != null)
                {
                    functionsManagerBrick.DisplayComplexDialogBoxNoBorder("ErrorMessageDisplayPanel", "Error1001");
                }
                // Also reached when Connect reported failure, and allowed is still false then.
                result[0] = allowed;
            }
            else if (functionsManagerBrick != null)
            {
                functionsManagerBrick.DisplayComplexDialogBoxNoBorder("ErrorMessageDisplayPanel", "Error1001");
            }
            return result;
        }

        /// <summary>
        /// Returns true unless a scope acquisition is triggering, or the motor is running while the
        /// command state attribute reports connected; each refusal also raises a warning. With no
        /// kernel, or with the topology not yet initialized, pmBrick stays null and saving is
        /// allowed.
        /// </summary>
        private bool CheckSaveOperationAllowed()
        {            
            bool result = true;
            if (this.kernel != null)
            {
                ParametersManagerBrick pmBrick = null;
                if (systemDevice.IsTopologyInitialized)
                {
                    pmBrick = this.kernel.ElementsProvider.GetElement<ParametersManagerBrick>(string.Format("{0}#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel", this.kernel.DomainId));
                }
                if (pmBrick != null)
                {
                    IAttribute scopeStateAttribute = pmBrick.GetElement("MDL#ExtraDataPM|CFG#ScopeAcquisition|ATB#ScopeStateCurrent") as IAttribute;
                    IAttribute motorRunningAttribute = systemDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#DeviceStates|PRM#MotorRunning|ATB#value");
                    // The scope check comes first, so a triggering acquisition refuses regardless
                    // of motor state; the string comparison is exact and case-sensitive.
                    if (scopeStateAttribute != null && scopeStateAttribute.AsString().Equals("TRIGGERING"))
                    {
                        this.kernel.ServicesManager.NotifyError(ErrorLevel.Warning, Properties.Resources.CannotSave_DuringScopeAcquistion);
                        result = false;
                    }
                    else if (motorRunningAttribute != null && motorRunningAttribute.AsBoolean())
                    {
                        // A running motor alone does not block saving; it does so only when this
                        // command state flag is also true.
                        IAttribute writeStateAttribute = systemDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#ATVCommandState|PRM#State_IsConnected|ATB#command.state");
                        if (writeStateAttribute != null && writeStateAttribute.AsBoolean())
                        {
                            this.kernel.ServicesManager.NotifyError(ErrorLevel.Warning, Properties.Resources.CannotSave_DuringMotorRunning);
                            result = false;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns true unless the drive is in fault with a matching LFT value and the user
        /// declines. LFT 3 triggers the prompt for any operation, LFT 77 only for Upload and
        /// Connect; for example, a Download with LFT 77 passes without a prompt. Stop refuses,
        /// ResetToFactorySettings returns the outcome of the reset write, and any other choice
        /// continues.
        /// </summary>
        private bool CheckDriveInFault(string currentOperation)
        {
            bool result = true;
            
            if (isDriveInFault)
            {
                if (valueLFT == 3 || ((currentOperation == UPLOAD_OPERATION || currentOperation == CONNECT_OPERATION) && valueLFT == 77))
                {
                    // The first element of the dialog result is unboxed straight to the dialog's
                    // enum, so the dialog must return that type in that slot.
                    DriveInFaultAskToContinueDialogBox.ResultDialogBox choice = (DriveInFaultAskToContinueDialogBox.ResultDialogBox)systemDevice.functionManager.DisplayComplexDialogBox("DriveInFaultAskToContinueDialogBox", new object[0])[0];
                    if (choice == DriveInFaultAskToContinueDialogBox.ResultDialogBox.Stop)
                    {
                        result = false;
                    }
                    else if (choice == DriveInFaultAskToContinueDialogBox.ResultDialogBox.ResetToFactorySettings)
                    {
                        result = ResetFCSParameter(); 
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Locks the protocol, reads the status word and sets the motor-running (mask 4),
        /// current-injected (mask 8) and drive-fault (mask 0x20) flags; for example, a status of
        /// 0x24 gives running and fault but no injection. Returns true only when the lock is
        /// obtained and both the response and its inner value array have exactly two elements.
        /// </summary>
        private bool ReadDriveStatus()
        {
            uint motorRunningMask = 4;
            uint currentInjectedMask = 8;
            uint driveFaultMask = 0x20;
            bool flag = false;
            if (protocolsManager.LockProtocol())
            {
                try
                {
                    object[] response = protocolsManager.ExecuteCommunicationService("UpdateStatusAndVelocity", (byte)1, (byte)0, "ReadFaultStatus", (ushort)0);
                    if (((response != null) && (response.Length == 2)) && ((bool)response[0]))
                    {
                        object[] statusValues = (object[])response[1];
                        if ((statusValues != null) && (statusValues.Length == 2))
                        {
                            uint uintValue = (uint)statusValues[0];
                            isMotorRunning = GetBoolean(motorRunningMask, uintValue);
                            isCurrentInjected = GetBoolean(currentInjectedMask, uintValue);
                            isDriveInFault = GetBoolean(driveFaultMask, uintValue);
                            // The function block state is queried only when there is exactly one
                            // sub-device, and the loop body runs once. Otherwise, or when the
                            // service returns null, isFunctionBlockRunning keeps its earlier value
                            // while the read still counts as successful.
                            if ((this.systemDevice.SubDevices != null) && (this.systemDevice.SubDevices.Count == 1))
                            {
                                foreach (IDeviceBrick brick in systemDevice.SubDevices.Values)
                                {
                                    this.currentDevice = brick;
                                    this.currentDevice.SynchronousServiceExists("UpdateFBSTParameterService");
                                    response = this.currentDevice.ExecuteSynchronousDeviceService("UpdateFBSTParameterService", null);
                                    if (response == null)
                                    {
                                        break;
                                    }
                                    isFunctionBlockRunning = (bool) response[0];
                                    break;
                                }
                            }
                            flag = true;
                        }
                    }
                }
                finally
                {
                    // Once taken, the lock is released in every case, including when a cast above
                    // throws.
                    protocolsManager.ReleaseProtocolLock();
                }
            }
            return flag;
        }

        /// <summary>
        /// Clears the DTM address attribute when the service finishes.
        /// </summary>
        public override void EndExecute()
        {
            UpdateAddressInfoToFdt(string.Empty);
        }

        /// <summary>
        /// Writes an empty string first and then the value, so the attribute passes through a
        /// different value even when addressValue equals what it already held; an empty
        /// addressValue leaves it cleared. Nothing happens if the attribute is missing.
        /// </summary>
        private void UpdateAddressInfoToFdt(string addressValue)
        {
            IAttribute addressUsedByDtmAttribute = this.systemDevice.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#AddressUsedByDTM");
            if (addressUsedByDtmAttribute != null)
            {
                addressUsedByDtmAttribute.ChangeFrom(this, string.Empty);
                addressUsedByDtmAttribute.ChangeFrom(this, addressValue);                
            }
        }

        /// <summary>
        /// Compares the address configured in the drive's RAM parameters with the first entry of
        /// the user's connection info for three protocol identifiers. On a mismatch it shows a
        /// dialog with both addresses and device names. The default choice, COM, keeps the
        /// connection as it is. A returned DTM rewrites the connection info as MBAddress XML,
        /// raises OnParameterChanged and publishes the address through UpdateAddressInfoToFdt.
        /// Other protocols are ignored.
        /// </summary>
        private void CheckComSettings()
        {
            if (this.protocolsManager != null)
            {
                // Upper-casing with the invariant culture lets the case labels below match
                // identifiers reported in either case.
                string protocoleUsed = this.protocolsManager.GetWorkingPhysicalProtocol().ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                object[] comUserParameter = this.protocolsManager.GetUserConnectionInfoAsObjects();
                IConfiguration ramConfiguration = kernel.ElementsProvider.GetElement<ParametersManagerBrick>(kernel.DomainId + "#DEV#Drive#DeviceModule.CD.ParameterModel").GetModel("DeviceParameters").GetConfiguration("RAM");
                
                switch (protocoleUsed)
                {
                    case "59629A40-285F-11DB-A98B-0800200C9A66":
                        {
                            // Unboxing cast: the stored value must be a boxed ushort, or this
                            // throws.
                            ushort modbusSerialAddress = (ushort) ramConfiguration.GetParameter("ADD").GetAttribute("Value").AsObject();
                            if (comUserParameter.Length > 0)
                            {
                                ushort comValue = Convert.ToUInt16(comUserParameter[0]);
                                // No prompt when the drive address is 0, the connection value is
                                // 248, or both agree; for example, drive 5 and connection 3
                                // prompts, and choosing DTM writes address 5.
                                if (modbusSerialAddress != 0 &&  comValue != 248 && modbusSerialAddress != comValue)
                                {
                                    string comDeviceName;
                                    string dtmDeviceName;
                                    this.GetDeviceName(out comDeviceName, out dtmDeviceName);
                                    AddressMismatchInfo mismatchInfo = new AddressMismatchInfo()
                                    {
                                        ComAddress = comValue.ToString(),
                                        DtmAddress = modbusSerialAddress.ToString(),
                                        ComDeviceReference = comDeviceName,
                                        DtmDeviceReference = dtmDeviceName
                                    };
                                    // Any answer other than the string DTM, including a null or
                                    // empty result, keeps the current connection settings.
                                    string selectedAddress = "COM";
                                    object[] retVal = systemDevice.functionManager.DisplayComplexDialogBox("AddressMismatchWarningDialog", mismatchInfo);
                                    if (retVal != null && retVal.Length > 0)
                                    {
                                        if (retVal[0] is string)
                                        {
                                            selectedAddress = retVal[0] as string;
                                        }
                                    }
                                    if ("DTM".Equals(selectedAddress))
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        XmlWriter xmlWriter = Tools.Xml.Writing.CreateXmlWriter(true, true, sb);
                                        Tools.Xml.Writing.StartBuffer(xmlWriter, "MBAddress");
                                        xmlWriter.WriteAttributeString("protocolId", "59629a40-285f-11db-a98b-0800200c9a66");
                                        xmlWriter.WriteAttributeString("address", modbusSerialAddress.ToString());
                                        Tools.Xml.Writing.CloseBuffer(xmlWriter);
                                        string data = sb.ToString();
                                        // The connection info is replaced first; only then is
                                        // OnParameterChanged raised and the new address published.
                                        this.protocolsManager.SetUserConnectionInfo(data);
                                        kernel.ServicesManager.NotifyEvent("OnParameterChanged", "<OnParameterChanged/>");
                                        this.UpdateAddressInfoToFdt(modbusSerialAddress.ToString());
                                    }
                                }
                            }
                            break;
                        }
                    case "59629A41-285F-11DB-A98B-0800200C9A66":
                        {
                            // IPM equal to 0 selects the IPC1 to IPC4 parameters and any other
                            // value selects IPA1 to IPA4; the four values are joined with dots, so
                            // 192, 168, 1 and 10 give 192.168.1.10.
                            object IpMode = ramConfiguration.GetParameter("IPM").GetAttribute("Value").AsObject();
                            string configuredIp = "0.0.0.0";
                            if (IpMode.ToString().ToLowerInvariant().Equals("0"))
                            {
                                configuredIp = ramConfiguration.GetParameter("IPC1").GetAttribute("Value").AsObject() + "." +
                                               ramConfiguration.GetParameter("IPC2").GetAttribute("Value").AsObject() + "." +
                                               ramConfiguration.GetParameter("IPC3").GetAttribute("Value").AsObject() + "." +
                                               ramConfiguration.GetParameter("IPC4").GetAttribute("Value").AsObject();
                            }
                            else
                            {
                                configuredIp = ramConfiguration.GetParameter("IPA1").GetAttribute("Value").AsObject() + "." +
                                               ramConfiguration.GetParameter("IPA2").GetAttribute("Value").AsObject() + "." +
                                               ramConfiguration.GetParameter("IPA3").GetAttribute("Value").AsObject() + "." +
                                               ramConfiguration.GetParameter("IPA4").GetAttribute("Value").AsObject();
                            }
                            if (comUserParameter.Length > 0 && comUserParameter[0] is string)
                            {
                                string comUserIp = comUserParameter[0].ToString();
                                if (!"0.0.0.0".Equals(configuredIp) && !string.Equals(configuredIp, comUserIp, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    string comDeviceName;
                                    string dtmDeviceName;
                                    this.GetDeviceName(out comDeviceName, out dtmDeviceName);
                                    AddressMismatchInfo mismatchInfo = new AddressMismatchInfo()
                                    {
                                        ComAddress = comUserIp,
                                        DtmAddress = configuredIp,
                                        ComDeviceReference = comDeviceName,
                                        DtmDeviceReference = dtmDeviceName
                                    };
                                    string selectedAddress = "COM";
                                    object[] retVal = systemDevice.functionManager.DisplayComplexDialogBox("AddressMismatchWarningDialog", mismatchInfo);
                                    if (retVal != null && retVal.Length > 0)
                                    {
                                        if (retVal[0] is string)
                                        {
                                            selectedAddress = retVal[0] as string;
                                        }
                                    }
                                    if ("DTM".Equals(selectedAddress))
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        XmlWriter xmlWriter = Tools.Xml.Writing.CreateXmlWriter(true, true, sb);
                                        Tools.Xml.Writing.StartBuffer(xmlWriter, "MBAddress");
                                        xmlWriter.WriteAttributeString("protocolId", "59629a41-285f-11db-a98b-0800200c9a66");
                                        xmlWriter.WriteAttributeString("ipaddress", configuredIp);
                                        xmlWriter.WriteAttributeString("tcpport", "502");
                                        xmlWriter.WriteAttributeString("unitid", "248");
                                        Tools.Xml.Writing.CloseBuffer(xmlWriter);
                                        string data = sb.ToString();
                                        this.protocolsManager.SetUserConnectionInfo(data);
                                        kernel.ServicesManager.NotifyEvent("OnParameterChanged", "<OnParameterChanged/>");
                                        this.UpdateAddressInfoToFdt(configuredIp);
                                    }
                                }
                            }
                            break;
                        }
                    case "5ACF9421-8950-4D76-845D-0DBA019A4944":
                        {
                            // Same flow as the first case, with ADCO as the drive address and the
                            // third protocol identifier written in lower case into the XML.
                            ushort modbusCanOpenAddress = (ushort)ramConfiguration.GetParameter("ADCO").GetAttribute("Value").AsObject();
                            if (comUserParameter.Length > 0)
                            {
                                ushort comValue = Convert.ToUInt16(comUserParameter[0]);
                                if (modbusCanOpenAddress != 0 && comValue != 248 && modbusCanOpenAddress != comValue)
                                {
                                    string comDeviceName;
                                    string dtmDeviceName;
                                    this.GetDeviceName(out comDeviceName, out dtmDeviceName);
                                    AddressMismatchInfo mismatchInfo = new AddressMismatchInfo()
                                    {
                                        ComAddress = comValue.ToString(),
                                        DtmAddress = modbusCanOpenAddress.ToString(),
                                        ComDeviceReference = comDeviceName,
                                        DtmDeviceReference = dtmDeviceName
                                    };
                                    string selectedAddress = "COM";
                                    object[] retVal = systemDevice.functionManager.DisplayComplexDialogBox("AddressMismatchWarningDialog", mismatchInfo);
                                    if (retVal != null && retVal.Length > 0)
                                    {
                                        if (retVal[0] is string)
                                        {
                                            selectedAddress = retVal[0] as string;
                                        }
                                    }
                                    if ("DTM".Equals(selectedAddress))
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        XmlWriter xmlWriter = Tools.Xml.Writing.CreateXmlWriter(true, true, sb);
                                        Tools.Xml.Writing.StartBuffer(xmlWriter, "MBAddress");
                                        xmlWriter.WriteAttributeString("protocolId", "5acf9421-8950-4d76-845d-0dba019a4944");
                                        xmlWriter.WriteAttributeString("address", modbusCanOpenAddress.ToString());
                                        Tools.Xml.Writing.CloseBuffer(xmlWriter);
                                        string data = sb.ToString();
                                        this.protocolsManager.SetUserConnectionInfo(data);
                                        kernel.ServicesManager.NotifyEvent("OnParameterChanged", "<OnParameterChanged/>");
                                        this.UpdateAddressInfoToFdt(modbusCanOpenAddress.ToString());
                                    }
                                }
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Both outputs start empty and stay empty when their attribute is missing; the DTM name
        /// comes from the topology drive reference and the connection-side name from the
        /// DtmScanInfo state.
        /// </summary>
        private void GetDeviceName(out string comDeviceName, out string dtmDeviceName)
        {
            comDeviceName = string.Empty;
            dtmDeviceName = string.Empty;
            var driveReferenceAttribute = this.systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification|ATB#Drive_Reference");
            if (driveReferenceAttribute != null)
            {
                dtmDeviceName = driveReferenceAttribute.AsString();
            }

            var scanInfoAttribute = this.systemDevice.extraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#DtmScanInfo");

            if (scanInfoAttribute != null)
            {
                comDeviceName = scanInfoAttribute.AsString();
            }
        }

        /// <summary>
        /// Reads object 7121 under the protocol lock and, when the first response element is true,
        /// stores the big-endian value of the first two returned bytes in valueLFT. Returns false
        /// if the lock fails or the response does not have two elements; valueLFT then keeps its
        /// previous value.
        /// </summary>
        private bool ReadLFTParameter()
        {
            bool flag = false;
            if (protocolsManager.LockProtocol())
            {
                try
                {
                    object[] response = systemDevice.ProtocolsManager.ExecuteCommunicationService(_ReadObjectCommunicationServiceId, 7121u, (byte)0x01, (byte)0x02, (byte)0x01, (byte)0x00, ACTION_ID);
                    if ((response != null) && (response.Length == 2))
                    {
                        flag = (bool)response[0];
                        if (flag)
                        {
                            this.valueLFT = (ushort) ConvertToInt((byte[]) response[1]);
                        }
                    }
                }
                finally
                {
                    protocolsManager.ReleaseProtocolLock();
                }
            }
            return flag;
        }

        /// <summary>
        /// Writes 64 to object 8002 as two bytes, high byte first, so 0x00 then 0x40. A failed
        /// write raises a warning and returns false; a failed lock returns false without a warning.
        /// </summary>
        private bool ResetFCSParameter()
        {
            bool flag = false;
            byte mostSignificantByte = GetMostSignificantByte(64);
            byte leastSignificantByte = GetLeastSignificantByte(64);
            if (protocolsManager.LockProtocol())
            {
                try
                {
                    object[] response = protocolsManager.ExecuteCommunicationService(_WriteObjectCommunicationServiceId, 8002u, (byte)0x01, new byte[] { mostSignificantByte, leastSignificantByte }, (byte)0x01, (byte)0x00, ACTION_ID);
                    if (((response != null) && (response.Length == 2)) && ((bool)response[0]))
                    {
                        flag = true;
                    }
                    else
                    {
                        kernel.ServicesManager.NotifyError(ErrorLevel.Warning, ATV32SystemServices.Properties.Resources.ERROR_RESET_TO_FACTORY_SETTINGS);
                    }
                }
                finally
                {
                    protocolsManager.ReleaseProtocolLock();
                }
            }
            return flag;
        }

        // Convert an byte Array to an integer
        public int ConvertToInt(byte[] intToByte)
        {
            byte leftMostByte = intToByte[0];
            byte rightMostByte = intToByte[1];

            // Convert the two bytes to a single integer.
            return (leftMostByte << 8) + rightMostByte;
        }
        /// <summary>
        /// For 64 this gives 0x40, and GetMostSignificantByte gives 0x00.
        /// </summary>
        private byte GetLeastSignificantByte(ushort code)
        {
            return (byte)(code & 0xFF);
        }
        private byte GetMostSignificantByte(ushort code)
        {
            return (byte)((code >> 8) & 0xFF);
        }
        
        /// <summary>
        /// True when any bit of mask is set in value.
        /// </summary>
        private bool GetBoolean(uint mask, uint value)
        {
            return (value & mask) != 0;
        }
    }
}
