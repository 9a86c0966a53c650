/*
 * Decides whether the connected drive is usable by checking its type first and then its reference,
 * inside one connection that is closed in a finally block. The type is read from words 5 to 7 of
 * the drive compatibility data. The reference is read through IdentificationTools and compared
 * with the de-duplicated supported list from the parameter model. When the type or the reference
 * text looks damaged, CheckForPCNCorrection reads the 18 identification registers and the drive
 * state. It hands them to the CheckForIdentificationParameters service, then reads the type again.
 * The result is a single bool, and each failure shows an error code on the error panel.
 */
using ArchitectureLayer.Services;
using DD.FM.Architecture;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using Kernel.Library.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ArchitectureLayer.Architecture.Attributes;
using ATV32DriveV1DeviceServices.Common;
using ATV32FunctionsTools;

namespace ATV32SystemServices.Identification
{
    [DefaultService(true)]
    class CheckPhysicalReference : SynchronousService
    {
        /// <summary>
        /// The type text must start with this prefix for TestType to pass.
        /// </summary>
        private  const string TYPE = "ATV32";
        private  readonly CheckForTransfertCompability transfertCompatibility;
        private  readonly IdentificationTools identificationTools;

        /// <summary>
        /// ID of the CheckPhysicalReference service.
        /// </summary>
        private const string SERVICE_ID = "CheckPhysicalReference";

        #region Paths
        /// <summary>
        /// Attribute path to the supported references in the device model; the value is read as a
        /// List&lt;string&gt;.
        /// </summary>
        private const string deviceSupportedValues = "MDL#Topology|" + "CFG#System_Temp|" + "CFG#Drive_Temp|" + "PRM#Drive_Identification|" + "ATB#Drive_Reference|" + "PPT#SupportedValues";


        #endregion Paths

        #region Services
        private const string GET_OBJECT = "ReadIdentificationObject";
        #endregion

        #region Constant values
        /// <summary>
        /// Device address 1, used both for the identification reads and by
        /// CheckForTransfertCompability.
        /// </summary>
        private const byte SYSTEM_DEVICE_ADD = 1;
        private const byte PORT_ID = 0;
        private const string ACTION_ID = "ReadObjectAction";
        #endregion Constant values

        #region Atributes
        /// <summary>
        /// Reference on the sytem device of APTV32.
        /// </summary>
        private readonly DeviceBrick deviceBrick;


        /// <summary>
        /// Filled by CheckForPCNCorrection with 18 register addresses; its size matches nbRegisters
        /// (0x12).
        /// </summary>
        ushort[] addresses = new ushort[18];
        ushort nbRegisters = 0x12;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor of SystemDeviceBrick
        /// </summary>
        /// <param name="serviceOwner">The owner of this service.</param>
        public CheckPhysicalReference(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            deviceBrick = (DeviceBrick)serviceOwner;
            // The same service id is passed to both helpers along with the owner.
            transfertCompatibility=new CheckForTransfertCompability(this.deviceBrick, SYSTEM_DEVICE_ADD, CheckPhysicalReference.SERVICE_ID);
            identificationTools = new IdentificationTools(this.deviceBrick, CheckPhysicalReference.SERVICE_ID);
        }
        #endregion Constructors

        #region Path to various Functional Modules
        /// <summary>
        /// The path has no {0} placeholder, so every string.Format call on it returns it unchanged.
        /// </summary>
        private const string cFunctionManagerBrickPath = "ATV32#FunctionModule#FunctionModule.DD.UserFunctions";
        private FunctionsManagerBrick functionManager;
        #endregion
        /// <summary>
        /// A connection counts as made only when the result is non-null, has more than one element
        /// and [0] is true. Otherwise the result is false and Error1001 is shown.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            bool result = true;
            object[] operationResult = deviceBrick.protocolsManager.Connect();
            if ((operationResult != null)
                && (operationResult.Length > 1)
                && ((bool)operationResult[0] == true))
            {
                try
                {
                    // Because of &&, TestReference runs only when TestType has returned true.
                    result = result && TestType();
                    result = result && TestReference();
                }
                finally
                {
                    // The connection is closed even if a test throws.
                    deviceBrick.protocolsManager.Disconnect();
                }
            }
            else
            {
                result = false;
                FunctionsManagerBrick functionManager = kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(string.Format(cFunctionManagerBrickPath, this.kernel.DomainId));
                if(functionManager != null)
                {
                    functionManager.DisplayComplexDialogBoxNoBorder("ErrorMessageDisplayPanel", new object[] { "Error1001" });
                }
            }
            return new object[] { result };
        }

        /// <summary>
        /// Checks the drive's reference.
        /// </summary>
        /// <returns>True if the drive Reference value is supported.</returns>
        private bool TestReference()
        {
                // Compares the trimmed reference with each supported entry; the first match sets
                // the result to true.
                bool result = false;
                string referenceValue = this.identificationTools.GetDriveReference();
                List<string> supportedReferences = this.SupportedFilteredReferenceList();


                for (int i = 0; i < supportedReferences.Count; i++)
                {
                    if (supportedReferences[i] == referenceValue.Trim())
                    {
                        result = true;
                        break;
                    }
                }
                // A reference that starts with the domain id and contains a space replaces the
                // list match: only a corrected type that starts with the domain id counts as
                // success. Otherwise, a failed match shows Error1018.
                if (referenceValue.StartsWith(this.kernel.DomainId) && referenceValue.Contains(" "))
                {
                    string typeValue=this.CheckForPCNCorrection(supportedReferences, referenceValue);
                    if (!string.IsNullOrEmpty(typeValue) && typeValue.StartsWith(this.kernel.DomainId))
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                else if (!result && functionManager!=null)
                {
                    functionManager.DisplayComplexDialogBoxNoBorder("ErrorMessageDisplayPanel", new object[] { "Error1018" });
                }
                return result;
           
        }

        /// <summary>
        /// Get the drive supported products reference from the device model.
        /// </summary>
        /// <returns>The supported products reference from the device model.</returns>
        private List<string> SupportedReferenceList()
        {
            // Cast straight to List<string>, so the model must store the supported values that
            // way.
            return (List<string>)deviceBrick.ParametersManager.GetAttribute(deviceSupportedValues).AsObject();
        }

        /// <summary>
        /// Checks the drive's type.
        /// </summary>
        /// <returns>True if the drive type is 'ATV32'.</returns>
        private bool TestType()
        {
            string driveTypeValue = string.Empty;
            string lastDriveTypeData = string.Empty;
            try
            {
                // A correction is tried when the type text contains a space or does not start with
                // TYPE; an empty text falls under the second test.
                driveTypeValue = this.CheckForDeviceType();
                if (driveTypeValue.Contains(" ") || !driveTypeValue.StartsWith(TYPE) || string.IsNullOrEmpty(driveTypeValue))
                {
                    lastDriveTypeData = driveTypeValue;
                    List<string> supportedReferenceList = this.SupportedFilteredReferenceList();
                    // The protocol is locked for the duration of the correction, and the finally
                    // block releases it.
                    deviceBrick.protocolsManager.LockProtocol();
                    driveTypeValue = this.CheckForPCNCorrection(supportedReferenceList, lastDriveTypeData)  ;
                }
            }
            catch
            {
                // Any exception shows Error1019, and the method still returns a result based on
                // the last type text.
                if (this.kernel != null)
                {
                    this.functionManager = this.kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(string.Format(cFunctionManagerBrickPath, this.kernel.DomainId));
                }
                if (this.functionManager != null)
                {
                    this.functionManager.DisplayComplexDialogBoxNoBorder("ErrorMessageDisplayPanel", new object[] { "Error1019" });
                }
            }
            finally
            {
                deviceBrick.protocolsManager.ReleaseProtocolLock();
            }
            // After a failed correction the text is empty, so the result is false.
            return driveTypeValue.StartsWith(TYPE);
        }

        /// <summary>
        /// Removes duplicates and keeps first-seen order; for example, ["A","B","A"] becomes
        /// ["A","B"].
        /// </summary>
        private List<string> SupportedFilteredReferenceList()
        {
            List<string> supportedReferences = this.SupportedReferenceList();
            List<string> supportedFilteredReferences = new List<string>();
            foreach (string reference in supportedReferences)
            {
                if (!supportedFilteredReferences.Contains(reference))
                {
                    supportedFilteredReferences.Add(reference);
                }
            } return supportedFilteredReferences;
        }
        /// <summary>
        /// Returns the type text re-read after a successful rewrite, or an empty string when any
        /// step fails. The two read failures show Error1011 through the functions manager set in
        /// BeforeExecute.
        /// </summary>
        private string CheckForPCNCorrection(List<string> supportedReferencesList, string typeValueBeforeChange)
        {
            string typeValue=string.Empty;
            ushort pcnaddrBeginsAt = 0xCF8;
            ushort driveState = 0;
            string driveStateString=string.Empty;
            // Fills addresses 0xCF8 to 0xD09, which is 18 consecutive registers.
            for (int addressCounter = 0; addressCounter < nbRegisters; addressCounter++)
            {
                addresses[addressCounter] = pcnaddrBeginsAt;
                ++pcnaddrBeginsAt;
            }
            object[] resultOfIdentificationCheck = this.deviceBrick.ProtocolsManager.ExecuteCommunicationService("NonConsecutiveRead", new object[] { SYSTEM_DEVICE_ADD, PORT_ID, CheckPhysicalReference.SERVICE_ID, addresses });
            if (resultOfIdentificationCheck != null)
            {
                if (resultOfIdentificationCheck.Length != 0 && (bool)resultOfIdentificationCheck[0])
                {
                    // Byte 1 of the returned byte array holds the drive state: 2 maps to RDY, 3 to
                    // NST and any other value to OTHERSTATE. When the read fails, the state text
                    // stays empty, and the other service then refuses the rewrite.
                    object[] resultForDriveState = this.deviceBrick.ProtocolsManager.ExecuteCommunicationService("IocReadObject", new object[6] { (uint)0xCA8, SYSTEM_DEVICE_ADD, (byte)2, (byte)1, PORT_ID, CheckPhysicalReference.SERVICE_ID });
                    if (resultForDriveState != null && resultForDriveState.Length == 2 && (bool)resultForDriveState[0])
                    {
                        driveState = Convert.ToUInt16(
                        (resultForDriveState[1] as byte[])[1]);
                        switch (driveState)
                        {
                            case 2:
                                {// ready
                                    driveStateString = "RDY";
                                    break;
                                }
                            case 3:
                                {// Not ready To Switch
                                    driveStateString = "NST";
                                    break;
                                }
                            default:
                                {
                                    driveStateString = "OTHERSTATE";
                                    break;
                                }
                        }
                    }
                    // The argument order must match what CheckForIdentificationParameters expects:
                    // the read result, the supported list, the state text and the previous type
                    // text.
                    object[] returnValue = this.kernel.ServicesManager.ExecuteInternalService("CheckForIdentificationParameters", (IServiceOwner)this.Owner, new object[4] { resultOfIdentificationCheck, supportedReferencesList, driveStateString, typeValueBeforeChange });
                    if (returnValue != null &&(bool)returnValue[0])
                    {
                        Trace.WriteLine("Address Written : result " + returnValue[0]);
                        typeValue = this.CheckForDeviceType();
                        
                    }
                }
                else
                {
                    if (this.functionManager != null)
                    {
                        functionManager.DisplayComplexDialogBoxNoBorder("ErrorMessageDisplayPanel", new object[] { "Error1011" });
                    }
                }
            }
            else
            {
                if (this.functionManager != null)
                {
                    functionManager.DisplayComplexDialogBoxNoBorder("ErrorMessageDisplayPanel", new object[] { "Error1011" });
                }
            }
            return typeValue;
        }

        /// <summary>
        /// Resolves the functions manager after the base preparation; TestReference and
        /// CheckForPCNCorrection use it to show errors.
        /// </summary>
        public override bool BeforeExecute()
        {
            bool executionResult = base.BeforeExecute();
            if (this.kernel != null)
            {
                this.functionManager = this.kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(string.Format(cFunctionManagerBrickPath, this.kernel.DomainId));
            }
            return executionResult;
        }
        /// <summary>
        /// After a protocol timeout, it clears the flag and reconnects before reading. Words 5, 6
        /// and 7 of the compatibility data are each formatted as unpadded hex and converted to
        /// text. When the data has eight or fewer words, an empty string is returned.
        /// </summary>
        private string CheckForDeviceType()
        {
            if (this.deviceBrick.protocolsManager.IsInTimeout())
            {
                this.deviceBrick.protocolsManager.SetTimeoutFlag(false);
                this.deviceBrick.protocolsManager.Connect();
            }
            string fullDeviceTypeName = string.Empty;
            ushort[] RDPMTData = this.transfertCompatibility.GetDriveCompatibilityDatas();
            if (RDPMTData != null && RDPMTData.Length > 7)
            {
                for (ushort counter = 0; counter < 3; counter++)
                {
                    fullDeviceTypeName = fullDeviceTypeName + this.identificationTools.ConvertHexStringToString(RDPMTData[5 + counter].ToString("X"));
                }
            }
            return fullDeviceTypeName;
        }
    }
}
