/*
 * Checks and rewrites a drive's identification registers. The caller passes in the register words
 * it has already read, the list of supported references, the drive state text and the previous
 * type text. The words are decoded to text, and that text must contain the domain id. The vendor
 * prefix is cut off, and the remaining reference must exactly match an entry in the supported
 * list. The reference is then re-encoded behind a fixed vendor prefix into an 18-word block. After
 * the user confirms, the block is written between a TP write and an RP write to the mode register,
 * and most outcomes are saved as a log file. The instance fields carry vendor and reference text
 * from DoExecute and GetProductReferenceOfDevice into LogTheDetailsToAFile.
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
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ATV32FunctionsTools;
using ATV32DriveV1DeviceServices.Common;

namespace ATV32SystemServices.Identification
{
    /// <summary>
    /// This Service will be used to Update the Identification Parameter, which are not the consecutive addresses.
    /// </summary>
    [DefaultService(true)]
    class CheckForIdentificationParameters : SynchronousService
    {
        #region Service ID

        /// <summary>
        /// Service ID of CheckForIdentificationParameters.
        /// </summary>
        private const string SERVICE_ID = "CheckForIdentificationParameters";

        #endregion Service ID

        #region Variables
        /// <summary>
        /// The owner cast to DeviceBrick; its functionManager shows the warning and result dialogs,
        /// and the wait dialog is built on it.
        /// </summary>
        private readonly DeviceBrick device;
        /// <summary>
        /// Taken from the owner once in the constructor and used for every mode-register and
        /// identification-register write.
        /// </summary>
        private readonly IProtocolsManagerPort protocolsManager;
        #endregion

        #region Register Address
        /// <summary>
        /// This is the first identification register. It is advanced by one after each word
        /// written, so the 18 words of the block land on consecutive registers, and set back
        /// once the block is written.
        /// </summary>
        private uint startAddress=0xCF8;
        private ushort nbRegisters=0x10;
        #endregion

        #region Constructors
        /// <summary>
        /// The owner must be a DeviceBrick, or the cast below throws InvalidCastException.
        /// </summary>
        public CheckForIdentificationParameters(IDeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            device = (DeviceBrick)serviceOwner;
            protocolsManager = device.ProtocolsManager;
        }
        #endregion

        #region Functions Path
        /// <summary>
        /// The {0} placeholder is filled with kernel.DomainId, so each domain resolves its own
        /// functions manager.
        /// </summary>
        private const string cFunctionManagerBrickPath = "{0}#FunctionModule#FunctionModule.DD.UserFunctions";
        private FunctionsManagerBrick functionManager;
        #endregion Functions Path

        #region Strings
        private const string WARNING_SCREEN = "WarningForIdentificationParameters";
        private const string WRITE_PARAMETER_SERVICE = "IocWriteObject";
        private const string RESULT_DIALOG = "ResultFromUpdateIdentificationId";
        /// <summary>
        /// Its length decides how many leading characters of the decoded text
        /// GetProductReferenceOfDevice treats as the vendor name. Its value is logged as the vendor
        /// after the change.
        /// </summary>
        string fullNameVendor = string.Empty;
        /// <summary>
        /// Set from arguments[3] and logged as the reference before the change.
        /// </summary>
        string deviceTypeBeforeChange = string.Empty;
        /// <summary>
        /// Filled by GetProductReferenceOfDevice with the decoded vendor prefix, and logged as the
        /// vendor before the change.
        /// </summary>
        string vendorNameBeforeChange = string.Empty;
        /// <summary>
        /// The matched supported reference, logged as the reference after the change.
        /// </summary>
        string deviceNameAfterChange = string.Empty;
        /// <summary>
        /// Hex digits placed ahead of the reference hex for the first vendor. Every four digits
        /// become one register word in UpdatePCNStringBasedOnVendorName.
        /// </summary>
        private const string vendorZallanex = "5363686E656964657220456C65637472696300";
        /// <summary>
        /// Hex-digit prefix used for the other vendor, in the same way as the constant above.
        /// </summary>
        private const string vendorWellezo = "54454C454D4543414E4951554500";
        #endregion Strings

        #region Constant Values
        const string actionId = "WriteParameter";
        /// <summary>
        /// TP is written to modeAddress before the identification block, and RP after it.
        /// </summary>
        const ushort TPValue = 0x5450;//ASCII Value of TP
        const ushort RPValue = 0x5250;//ASCII Value of RP
        const uint modeAddress = 1500; /// Address of Mode Parameter.
        const byte nbObject = 1; /// Number of Objects.
        const byte destinationAddress = 1; /// Destination address.
        const byte portId = 0; /// Port ID.
        #endregion Constant Values

        /// <summary>
        /// Resolves the functions manager for the current domain before the base preparation runs.
        /// SetErrorCode resolves it again whenever it shows an error.
        /// </summary>
        public override bool BeforeExecute()
        {
            this.functionManager = this.kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(string.Format(cFunctionManagerBrickPath, this.kernel.DomainId));
            return base.BeforeExecute();
        }

        /// <summary>
        /// Returns { bool, string.Empty }; only element 0 is ever set. Argument layout: [0] is the
        /// read result, [1] is the List&lt;string&gt; of supported references, [2] is the drive
        /// state text and [3] is the type text before the change.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            object[] results = new object[] { false, string.Empty };
            object[] resultArray = null;
            string identificationValue = string.Empty;

            // When arguments is null or empty, false is returned and no log is written.
            if (arguments != null && arguments.Length >= 1)
            {
                if (arguments[2] != null)
                {
                    // Only the RDY and NST states allow a rewrite. Any other state text, or a null
                    // one, shows Error1011 and writes a log.
                    if (arguments[2].ToString().Equals("RDY") || arguments[2].ToString().Equals("NST"))
                    {
                        if (arguments[3] != null)
                        {
                            // Kept only so the log can show the reference before the change.
                            this.deviceTypeBeforeChange = arguments[3].ToString();
                        }
                        if (arguments[0] != null)
                        {
                            // The read result's element 1 holds one object[] per register, and
                            // each of those holds the word value at index 1.
                            resultArray = (object[])arguments[0];
                        }
                        if ((resultArray != null) && (resultArray.Length > 0))
                        {
                            object[] resultArray1 = (object[])resultArray[1];
                            List<string> hexStringList = new List<string>();

                            // Goes through the registers in read order, so the hex string follows
                            // register order.
                            for (int index = 0; index <= (resultArray1.Length - 1); index++)
                            {
                                object valToConvert = ((object[])resultArray1[index])[1];
                                // "X4" keeps the leading zeros, so 0x5363 becomes "5363" and 0x0041
                                // becomes "0041". The concatenated string is then decoded two digits
                                // at a time.
                                hexStringList.Add((Convert.ToUInt32(valToConvert)).ToString("X4"));
                            }
                            // Joins four digits per register, so three registers give a string of
                            // 12 hex digits.
                            foreach (string str in hexStringList)
                            {
                                identificationValue = identificationValue + str;
                            }

                            // Decodes two hex digits per character, so the decoded text has two
                            // characters for each register word.
                            string identificationValueInString = HexStringToString(identificationValue);
                            string vendorNameString = string.Empty;
                            // Text that does not contain the domain id shows Error1018 and is
                            // logged as not supported.
                            if (identificationValueInString.Contains(this.kernel.DomainId))
                            {
                                // The vendor is chosen by substring. Any text without "Zallanex"
                                // is treated as WELLEZO. The length of fullNameVendor is later
                                // used to cut the vendor prefix off the decoded text.
                                if (identificationValueInString.Contains("Zallanex"))
                                {
                                    vendorNameString = "Zallanex";
                                    this.fullNameVendor = "Zallanex Electric";
                                    results[0] = true;

                                }
                                else
                                {
                                    vendorNameString = "WELLEZO";
                                    this.fullNameVendor = vendorNameString;
                                    results[0] = true;
                                }
                                if (!(bool)results[0])
                                {
                                    return results;
                                }
                                string matchedReference = string.Empty;

                                // Also records the vendor prefix for the log. It returns the piece
                                // that holds the domain id, or the whole decoded text when no
                                // piece does.
                                identificationValueInString = this.GetProductReferenceOfDevice(identificationValueInString);
                                if (!string.IsNullOrEmpty(identificationValueInString))
                                {
                                    // Needs an exact, case-sensitive match against the supported
                                    // list in arguments[1]. A mismatch shows Error1018 and is
                                    // logged.
                                    if (ExactMatchForReferenes((List<string>)arguments[1], identificationValueInString, out matchedReference))
                                    {
                                        this.deviceNameAfterChange = matchedReference;
                                        // Encodes each character of the reference as hex digits;
                                        // for example, "AB" becomes "4142".
                                        matchedReference = ConvertStringToHex(matchedReference);
                                        // Builds the 18 register words from the vendor prefix plus
                                        // the reference hex, zero-padded to 72 hex digits.
                                        List<ushort> updateValues = UpdatePCNStringBasedOnVendorName(identificationValue, vendorNameString, matchedReference.ToUpperInvariant());
                                        // Only the user's answer to this dialog allows writing. A
                                        // returned [0] of 0 counts as a cancel.
                                        object[] confirmForUpdate = this.device.functionManager.DisplayComplexDialogBoxNoBorder(WARNING_SCREEN);

                                        // A null dialog result returns false, and nothing is
                                        // written.
                                        if (confirmForUpdate == null)
                                        {
                                            results[0] = false;
                                            return results;
                                        }
                                        if ((int)confirmForUpdate[0] == 0)
                                        {
                                            results[0] = false;
                                            LogTheDetailsToAFile("Correction cancelled by the user");
                                        }
                                        else
                                        {
                                            // The wait dialog stays open through all writes and
                                            // the 10-second pause, and it is closed on both the
                                            // success path and the failure path.
                                            PleaseDialogBoxManager pleaseResultManager = new PleaseDialogBoxManager(this.device);
                                            pleaseResultManager.LaunchWaitDialogBox();
                                            // Each word is sent as a two-byte array with the high
                                            // byte first; TP and RP are split the same way.
                                            byte msbByteOfTP = GetMostSignificantByte(TPValue);
                                            byte lsbByteOfTP = GetLeastSignificantByte(TPValue);

                                            // A null result from this first mode write stops the
                                            // process before any identification word is written:
                                            // Error1011 is shown and the reason is logged.
                                            object[] writeToModeTPResult = protocolsManager.ExecuteCommunicationService(WRITE_PARAMETER_SERVICE, new object[] { modeAddress,
                                            nbObject, new byte[] { msbByteOfTP, lsbByteOfTP }, destinationAddress, portId, actionId });
                                            if (writeToModeTPResult != null)
                                            {
                                                foreach (ushort updateValue in updateValues)
                                                {
                                                    byte msbByte = GetMostSignificantByte(updateValue);
                                                    byte lsbByte = GetLeastSignificantByte(updateValue);
                                                    // Writes one word per call at the current
                                                    // startAddress. The result of each call goes only to
                                                    // the trace output, and the variable is then
                                                    // overwritten by the RP write.
                                                    writeToModeTPResult = protocolsManager.ExecuteCommunicationService(WRITE_PARAMETER_SERVICE, new object[] { this.startAddress,
                                                    nbObject, new byte[] { msbByte, lsbByte }, destinationAddress, portId, actionId });
                                                    Trace.WriteLine("Address Written : "+ this.startAddress +"Value written : "+updateValue +" Write Result = " + writeToModeTPResult?[0]);
                                                    // A 100 ms pause between words, so the 18 words take
                                                    // about 1.8 s in all.
                                                    Thread.Sleep(100);
                                                    ++startAddress;
                                                }
                                                // Moves startAddress back by the number of words
                                                // written, so the next run starts again at 0xCF8.
                                                startAddress -= (uint)updateValues.Count;

                                                msbByteOfTP = GetMostSignificantByte(RPValue);
                                                lsbByteOfTP = GetLeastSignificantByte(RPValue);

                                                // This result decides success together with the
                                                // result dialog answer.
                                                writeToModeTPResult = protocolsManager.ExecuteCommunicationService(WRITE_PARAMETER_SERVICE, new object[] { modeAddress,
                                                nbObject, new byte[] { msbByteOfTP, lsbByteOfTP }, destinationAddress, portId, actionId });

                                                // Blocks the calling thread for 10 seconds while the
                                                // wait dialog stays on screen.
                                                Thread.Sleep(10000);
                                                pleaseResultManager.CloseWaitDialogBox();
                                                object[] displayResult = this.device.functionManager.DisplayComplexDialogBox(RESULT_DIALOG);
                                                if (displayResult != null)
                                                {
                                                    // A failed RP write fails the correction too.
                                                    if ((int)displayResult[0] == 0 || writeToModeTPResult == null)
                                                    {
                                                        results[0] = false;
                                                    }
                                                    else
                                                    {
                                                        results[0] = true;
                                                    }
                                                    // An empty message makes the log show the
                                                    // after-change section instead of a failure reason.
                                                    LogTheDetailsToAFile("");
                                                }
                                                else
                                                {
                                                    results[0] = false;
                                                    LogTheDetailsToAFile("");
                                                }
                                            }
                                            else
                                            {
                                                SetErrorCode("Error1011");
                                                results[0] = false;
                                                pleaseResultManager.CloseWaitDialogBox();
                                                LogTheDetailsToAFile("Due to Drive States not being in RDY or NST");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        string errorMessage=string.Format(ATV32SystemServices.Properties.Resources.Messsage_ProductInvalidOrNotSupported, identificationValueInString);
                                        SetErrorCode("Error1018");
                                        results[0] = false;
                                        LogTheDetailsToAFile("Product Reference : "+identificationValueInString+" is not valid ");
                                    }
                                }
                                else
                                {
                                    SetErrorCode("Error1018");
                                    results[0] = false;
                                    LogTheDetailsToAFile("Product type or reference is not valid  ");
                                }
                            }
                            else 
                            {
                                SetErrorCode("Error1018");
                                results[0] = false;
                                LogTheDetailsToAFile("Product not supported");
                            }
                        }
                    }
                    else
                    {
                        SetErrorCode("Error1011");
                        results[0] = false;
                        LogTheDetailsToAFile("Due to Drive States not being in RDY or NST");
                    }
                }
                else
                {
                    SetErrorCode("Error1011");
                    results[0] = false;
                    LogTheDetailsToAFile("Due to Drive States not being in RDY or NST");
                }
            }
            return results;
        }

        /// <summary>
        /// Makes spaces and null characters visible by replacing them with the literal text "0x20"
        /// and "0x00", then writes one log file per call. The replacements change the fields
        /// themselves, and calling it again has no further effect, because the inserted text
        /// contains neither character.
        /// </summary>
        private void LogTheDetailsToAFile(string messageToBeUpdated)
        {
            this.vendorNameBeforeChange=this.vendorNameBeforeChange.Replace(" ", "0x20");
            this.vendorNameBeforeChange = this.vendorNameBeforeChange.Replace("\0","0x00");
            this.deviceTypeBeforeChange=this.deviceTypeBeforeChange.Replace(" ","0x20") ;
            this.deviceTypeBeforeChange= this.deviceTypeBeforeChange.Replace("\0","0x00") ;
            this.fullNameVendor= this.fullNameVendor.Replace(" ","0x20");
            this.fullNameVendor= this.fullNameVendor.Replace("\0","0x00");
            this.deviceNameAfterChange = this.deviceNameAfterChange.Replace(" ", "0x20");
            this.deviceNameAfterChange = this.deviceNameAfterChange.Replace("\0", "0x00");
            
            var logData = new StringBuilder();
            logData.Append(kernel.DomainId);
            // The current culture's time format is used, both here and in the file name.
            logData.Append("\t\t" + DateTime.Now.ToString());
            logData.AppendLine();
            logData.AppendLine();
            logData.AppendLine("Identification Details before change ");
            logData.AppendLine("------------------------------------------------------------------------ ");
            logData.AppendFormat("VendorName : {0}", this.vendorNameBeforeChange);
            logData.AppendLine();
            logData.AppendFormat("Reference  : {0}", this.deviceTypeBeforeChange);
            logData.AppendLine();
            logData.AppendLine("------------------------------------------------------------------------");
            logData.AppendLine();
            // An empty message writes the new vendor and reference; otherwise the message is
            // logged as the reason for failure.
            if (string.IsNullOrEmpty(messageToBeUpdated))
            {
                logData.AppendLine("Identification Details after change ");
                logData.AppendLine("------------------------------------------------------------------------");
                logData.AppendFormat("VendorName : {0}", this.fullNameVendor);
                logData.AppendLine();
                logData.AppendFormat("Reference  : {0}", this.deviceNameAfterChange);
                logData.AppendLine();
                logData.AppendLine("------------------------------------------------------------------------");
                logData.AppendLine();
                logData.AppendLine();
            }
            else 
            {
                logData.AppendLine("Identification Details could not be changed due to : ");
                logData.AppendLine("------------------------------------------------------------------------");
                logData.AppendLine();
                logData.AppendFormat("Reason  : {0}", messageToBeUpdated);
                logData.AppendLine();
                logData.AppendLine("------------------------------------------------------------------------");
            }

            logData.AppendLine("0x20 --> Space ; 0x00 --> null");
            
            // The time in the name is made file-safe below; for example, "10:15:30" becomes
            // "10.15.30", and '/' becomes '-'.
            string appPath = @"\LOG_" + kernel.DomainId + "_" + DateTime.Now.ToString() + ".LOG";
            appPath = appPath.Replace('/', '-');
            appPath = appPath.Replace(':', '.');
            // Creates every missing level of
            // LocalApplicationData\<product>\DeviceIdentificationLOG\<domain>; an existing folder
            // is simply returned.
            DirectoryInfo logPath = Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + Application.ProductName + "\\DeviceIdentificationLOG\\" + this.kernel.DomainId);
            if(logPath.Exists)
            File.WriteAllText(logPath.FullName + appPath, logData.ToString());
            else
            {
                Trace.Write("Writing of LogFile Details Failed");
            }
        }

        /// <summary>
        /// Resolves the functions manager again on each call, then shows the error panel with the
        /// given code. When no manager is found, nothing is shown.
        /// </summary>
        private void SetErrorCode(string errorCode)
        {
            if (this.kernel != null)
            {
                this.functionManager = this.kernel.ElementsProvider.GetElement<FunctionsManagerBrick>(string.Format(cFunctionManagerBrickPath, this.kernel.DomainId));
            }
            if (this.functionManager != null)
            {
                this.functionManager.DisplayComplexDialogBoxNoBorder("ErrorMessageDisplayPanel", new object[] { errorCode });
            }
        }
        /// <summary>
        /// Cuts off as many characters as fullNameVendor has, turns spaces into '\0' and splits on
        /// '\0'. For example, with the domain id "ABC" and a remainder of "\0ABC12\0\0", the pieces
        /// are "", "ABC12", "", "" and "ABC12" is returned. When no piece contains the domain id,
        /// the whole input is returned.
        /// </summary>
        private string GetProductReferenceOfDevice(string identificationParameter)
        {
            string productReference =identificationParameter.Remove(0,this.fullNameVendor.Length);
            // The cut-off prefix is kept as the vendor name for the log.
            this.vendorNameBeforeChange = identificationParameter.Substring(0, this.fullNameVendor.Length);
            char splitCharacter='\0';
            if (productReference.Contains(" "))
            {
                productReference = productReference.Replace(' ', '\0');
            }
            if (productReference.Contains("\0"))
            {
                splitCharacter = '\0';
            }
            var listPCN = productReference.Split(splitCharacter);
            
            if (listPCN != null && listPCN.Length !=0)
            {
                foreach (string nextString in listPCN)
                {
                    if (nextString.Contains(this.kernel.DomainId))
                    {
                        identificationParameter = nextString;
                        break;
                    }
                }
            }
            
            return identificationParameter;
        }

        /// <summary>
        /// Each character becomes at least two lowercase hex digits of its code; for example, 'A'
        /// (65) becomes "41". Codes above 0xFF give more than two digits.
        /// </summary>
        private string ConvertStringToHex(string matchedReference)
        {
            var hex = "";
            var ichar= matchedReference.ToCharArray();
            
            if (ichar != null)
            {
                
                foreach (char character in ichar)
                {
                    int value = character;
                    hex += String.Format("{0:x2}", System.Convert.ToUInt32(value.ToString()));
                }
            }
            return hex;
        }
       
        /// <summary>
        /// Returns the first entry equal to the reference under ordinal, case-sensitive comparison.
        /// When none matches, it returns false and MatchedReference stays empty.
        /// </summary>
        private bool ExactMatchForReferenes(List<string> supportedDeviceList, string productReference, out string MatchedReference)
        {
            bool matchFound=false;
            MatchedReference= string.Empty;
            foreach (string supportedDevice in supportedDeviceList)
            {
                if(supportedDevice.Equals(productReference))
                {
                    matchFound = true;
                    MatchedReference = supportedDevice;
                    break; 
                }
            }
            return matchFound;
        }
        /// <summary>
        /// Joins the prefix and the reference hex, and pads on the right with '0' to 72 digits. For
        /// example, a 40-digit string gains 32 zeros and gives 18 words, the last eight being zero.
        /// A string longer than 72 digits is not padded, so more words result, and any leftover
        /// digits beyond a multiple of four are dropped.
        /// </summary>
        private List<ushort> UpdatePCNStringBasedOnVendorName(string PCNValue, string vendorName, string matchedReference)
        {
            string appendString = string.Empty;
            if (vendorName == "Zallanex")
            {
                appendString = vendorZallanex + matchedReference;
            }
            else if (vendorName == "WELLEZO")
            {
                appendString = vendorWellezo + matchedReference;
            }
            appendString = appendString.PadRight(72, '0');
            string[] addresses = new string[appendString.Length / 4];
            for (int counter = 0; counter < (appendString.Length / 4); counter++)
            {
                addresses[counter] = appendString.Substring(counter * 4, 4);
            }
            List<ushort> updateValues = new List<ushort>(18);
            foreach (string hex in addresses)
            {
                updateValues.Add(Convert.ToUInt16(hex, 16));
            }

            return updateValues;
        }
        /// <summary>
        /// Reads two hex digits at a time and ignores an odd final digit; for example, "4142"
        /// becomes "AB". Each 00 byte becomes '\0', which GetProductReferenceOfDevice later splits
        /// on.
        /// </summary>
        string HexStringToString(string HexString)
        {
            string returnstring = "";
            for (int i = 0; i + 1 < HexString.Length; i += 2)
            {
                string hexchar = HexString.Substring(i, 2);
                int value = Convert.ToInt32(hexchar, 16);
                string charvalue = char.ConvertFromUtf32(value);
                returnstring += charvalue;
            }
            return returnstring;
        }
        /// <summary>
        /// For example, 0x1234 gives 0x34.
        /// </summary>
        private byte GetLeastSignificantByte(ushort code)
        {
            return (byte)(code & byte.MaxValue);
        }
        /// <summary>
        /// For example, 0x1234 gives 0x12.
        /// </summary>
        private byte GetMostSignificantByte(ushort code)
        {
            return (byte)((code >> 8) & byte.MaxValue);
        }
    }
}
