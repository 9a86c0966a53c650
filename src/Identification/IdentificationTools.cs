using System;
using System.Text;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;
using DD.SysDev.System;
using System.Windows.Forms;

namespace ATV32SystemServices.Identification
{
    /// <summary>
    /// Reads identification objects from the system device at address 0x01 on port 0x00 and turns
    /// the raw words into version and serial strings. Only the brick is kept; the service id
    /// argument is not stored.
    /// </summary>
    public class IdentificationTools
    {
        /// <summary>
        /// System device
        /// </summary>
        private DeviceBrick deviceBrick = null;

        /// <summary>
        /// Drive address
        /// </summary>
        private const byte DRIVE_SERIAL_NUMBER_ADDRESS = 0x80;
        /// <summary>
        /// Number of UINT16 to request in one time 
        /// </summary>
        private const int PRODUCT_PARAMETERS_COUNT = 0x10;
        /// <summary>
        /// Based Index of SPN 
        /// </summary>
        private const int SPN_INDEX = 0;
        /// <summary>
        /// Index of SW Product Version Executable 
        /// </summary>
        private const int VSPE_INDEX = 2;
        /// <summary>
        /// Index of Executable Function Set 
        /// </summary>
        private const int SFE1_INDEX = 3;
        /// <summary>
        /// Index of Customer 1 Number 
        /// </summary>
        private const int C1N1_INDEX = 7;
        /// <summary>
        /// Index of Nominal Controller Version 
        /// </summary>
        private const int NCV_INDEX = 11;
        /// <summary>
        /// Index of Valid Calibration 
        /// </summary>
        private const int VCAL_INDEX = 12;
        /// <summary>
        /// Index of Power Version 
        /// </summary>
        private const int PWVU_INDEX = 13;
        /// <summary>
        /// GetObject Service Id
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
        /// Action Id
        /// </summary>
        private const string ACTION_ID = "ReadObjectAction";
        /// <summary>
        /// CANopen
        /// </summary>
        private const string CANOPEN_ID = "5acf9421-8950-4d76-845d-0dba019a4944";
        /// <summary>
        /// Modbus serial line 
        /// </summary>
        private const string MODBUS_SL_ID = "59629a40-285f-11db-a98b-0800200c9a66";

        private const string RESULT_DIALOG = "ForwardCompatibilityConfirmationId";

        #region Constructors

        /// <summary>
        /// The Constructor
        /// </summary>
        /// <param name="deviceBrick">Device Brick reference</param>
        /// <param name="service_id">Service Id</param>
        public IdentificationTools(DeviceBrick deviceBrick, String service_id)
        {
            // Every method except DisplayForwardCompatibilityMessage dereferences deviceBrick
            // without a check, so a null brick throws NullReferenceException there.
            this.deviceBrick = deviceBrick;
        }


        #endregion









        /// <summary>
        /// Get Drive reference from the target vi GetObject Function
        /// </summary>
        /// <returns>Drive reference</returns>
        public string GetDriveReference()
        {
            String deviceReference = string.Empty;
            // Reads identification object 0x01. The update service reads the vendor name from
            // object 0x00 and the identification words from objects 0x80 to 0x85.
            object[] getObjectResult = deviceBrick.protocolsManager.ExecuteCommunicationService(GET_OBJECT, new object[]{ SYSTEM_DEVICE_ADD, PORT_ID, ACTION_ID, (byte)0x01, (byte)0x01 });

            // A response is used only when it has exactly two entries and entry 0 is true. Entry 1
            // must be an object[] whose second element holds the raw bytes. Entry 0 is cast
            // outside the try, so a non-bool value there reaches the caller as an
            // InvalidCastException.
            if (getObjectResult != null && getObjectResult.Length == 2 && (bool)getObjectResult[0])
            {
                // Check if the response object is an array byte
                if (getObjectResult[1].GetType() == typeof(object[]))
                {
                    try
                    {
                        object[] serialObject = (object[])getObjectResult[1];
                        deviceReference = Encoding.ASCII.GetString((byte[])serialObject[1]);
                    }
                    catch (Exception)
                    {
                        // A cast or index failure inside the payload gives an empty reference
                        // instead of an exception. Callers cannot tell this apart from an empty
                        // ASCII payload.
                        deviceReference = "";
                    }
                }
            }
            return deviceReference;
        }

        /// <summary>
        /// Get the device software version
        /// </summary>
        /// <returns>Firmware Version</returns>
        public string GetDriveVersion()
        {
            // GetUShortValues falls back to a one-element array, so when the read fails or returns
            // fewer than three words there is no VSPE_INDEX (2) word and the version is empty.
            UInt16[] identificationIntValues = GetUShortValues(DRIVE_SERIAL_NUMBER_ADDRESS);
            return identificationIntValues.Length > VSPE_INDEX ? FormatVersionToString(identificationIntValues[VSPE_INDEX]) : string.Empty;
        }

        /// <summary>
        /// Gets the Ushort values from the request
        /// </summary>
        /// <param name="address">address index</param>
        /// <returns>The UShort Values</returns>
        private UInt16[] GetUShortValues(byte address)
        {
            // Stays null when the status is false, the payload is not an object[], or ByteToShort
            // rejects an empty or odd-length byte array.
            UInt16[] identificationIntValues = null;

            object[] result = deviceBrick.protocolsManager.ExecuteCommunicationService(GET_OBJECT, new object[]{ SYSTEM_DEVICE_ADD,  PORT_ID, ACTION_ID, address, (byte)0x01 });

            if (result != null && result.Length == 2 && (bool)result[0])
            {
                // Check if the response object is an array byte
                if (result[1].GetType() == typeof(object[]))
                {
                    try
                    {
                        object[] identificationObject = (object[])result[1];
                        identificationIntValues = ByteToShort((byte[])identificationObject[1]);
                    }
                    catch (Exception)
                    {
                        // A one-word array is used instead of null so that callers still get
                        // something to check with Length.
                        identificationIntValues = new ushort[1];
                    }
                }
            }

            // Callers always get a non-null array. A failed read looks like the single word 0, so
            // callers must check Length before indexing.
            if (identificationIntValues == null)
                identificationIntValues = new ushort[1];
            return identificationIntValues;
        }

        /// <summary>
        /// Convert an array of Hexastring into a string
        /// i.e ="0x7650" --> return "vP"
        /// </summary>
        /// <param name="hexStr">Hexadecimal string</param>
        /// <returns>String</returns>
        public string ConvertHexStringToString(string hexStr)
        {
            // Null input throws NullReferenceException. A pair that is not hex throws
            // FormatException.
            string str = "";

            // Takes two hex digits per pass, e.g. "7650" gives 0x76 'v' then 0x50 'P'.
            while (hexStr.Length > 1)
            {
                str += Convert.ToChar(Convert.ToUInt32(hexStr.Substring(0, 2), 16));
                hexStr = hexStr.Substring(2, hexStr.Length - 2);
            }

            // With an odd length the last digit becomes a control character 0x0 to 0xF, e.g. "765"
            // gives "v" followed by '\x05'.
            if (hexStr.Length == 1)
            {
                str += Convert.ToChar(Convert.ToUInt32(hexStr, 16)).ToString();
            }

            return str;
        }

        /// <summary>
        /// It converts the firmware version in a string xx.yy(IExx)
        /// </summary>        
        /// <param name="productVersionCoupled">The value containing firmware version</param>        
        ///  <returns>The returned firmware version e.g. V1.2IEXX</returns>        
        public string FormatFirmwareVersionToString(UInt16 productVersionCoupled)
        {
            // vspemsb holds the high byte. Only that byte is printed; the low byte is ignored and
            // the suffix is the literal "IEXX". Example: 0x1203 gives "V1.2IEXX".
            byte vspemsb = this.GetMostSignificantByte(productVersionCoupled);
            byte vspelsb = this.GetLeastSignificantByte(productVersionCoupled);
            byte vspemsbmsb = (byte)((vspemsb >> 4) & 0x0F);
            byte vspemsblsb = (byte)(vspemsb & 0x0F);

            return "V" + vspemsbmsb.ToString("X") + "."
                    + vspemsblsb.ToString("X") + "IEXX";

        }

        /// <summary>
        /// It converts the firmware version in a string xx.yy(IExx)
        /// </summary>        
        /// <param name="productVersionCoupled">The value containing firmware version</param>        
        ///  <returns>The returned firmware version e.g. V1.2IE17</returns>        
        public string FormatVersionToString(UInt16 productVersionCoupled)
        {
            // vspemsb holds the high byte and vspelsb the low byte. Each nibble prints as one hex
            // digit. Example: 0x1217 gives "V1.2IE17", and 0xAB05 gives "VA.BIE05".
            byte vspemsb = this.GetMostSignificantByte(productVersionCoupled);
            byte vspelsb = this.GetLeastSignificantByte(productVersionCoupled);
            byte vspemsbmsb = (byte)((vspemsb >> 4) & 0x0F);
            byte vspemsblsb = (byte)(vspemsb & 0x0F);
            byte vspelsbmsb = (byte)((vspelsb >> 4) & 0x0F);
            byte vspelsblsb = (byte)(vspelsb & 0x0F);



            return "V" + vspemsbmsb.ToString("X") + "."
                    + vspemsblsb.ToString("X") + "IE"
                    + vspelsbmsb.ToString("X") + vspelsblsb.ToString("X");
        }

        /// <summary>
        /// It extracts the least significant byte from the given Unit16
        /// </summary>      
        /// <param name="code">The given Unit16 code</param>      
        /// <returns>The returned byte</returns>       
        public byte GetLeastSignificantByte(ushort code)
        {
            return (byte)(code & 0xFF);
        }

        /// <summary>
        /// It extracts the most significant byte from the given Unit16
        /// </summary>      
        /// <param name="code">The given uint16  code</param>      
        /// <returns>The returned byte</returns>       
        public byte GetMostSignificantByte(ushort code)
        {
            return (byte)((code >> 8) & 0xFF);
        }

        /// <summary>
        /// Converts a bytes array into a ushorts array
        /// </summary>
        /// <param name="bytesArray">the array to convert</param>
        /// <returns>the converted byte array</returns>
        public UInt16[] ByteToShort(byte[] bytesArray)
        {
            UInt16[] result = null;

            // An empty or odd-length array returns null, so no trailing byte is silently dropped.
            // Null input throws NullReferenceException.
            if (bytesArray.Length != 0 && bytesArray.Length % 2 == 0)
            {
                int wordCount = bytesArray.Length / 2;
                result = new UInt16[wordCount];
                for (int i = 0; i < wordCount; i++)
                {
                    // Pairs are big-endian: bytes {0x12, 0x34} give 0x1234.
                    result[i] = GetWord(bytesArray[i * 2], bytesArray[i * 2 + 1]);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the word
        /// </summary>
        /// <param name="firstByte">The first byte</param>
        /// <param name="secondByte">The Second Byte</param>
        /// <returns>The word</returns>
        protected static UInt16 GetWord(byte firstByte, byte secondByte)
        {
            return (UInt16)((firstByte << 8) | secondByte);
        }


        /// <summary>
        /// Updates the command panel display. If the current protocol is CANopen and the service called
        /// is UpdateTopologiFromPhysical then command panel display shall be hidden
        /// </summary>
        public void UpdateCommandPanelDisplayStatus()
        {
            // Compared by string equality with the CANopen protocol GUID. Other protocols leave
            // the display state as it is, and nothing here sets it back to visible.
            if (deviceBrick.ProtocolManager.GetWorkingPhysicalProtocol() == CANOPEN_ID)
            {
                deviceBrick.functionManager.ChangeFunctionState("SystemFunctions", "CommandPanelDisplay", "Status.hidden", "true");
            }
        }

        /// <summary>
        /// This fonction will display a message to display to the user that he is on forward compatibility mode. if this latest accept this
        /// it will proceed to downgrade the actual DTM configuration, otherwise the device tree node will not be added
        /// </summary>
        /// <param name="deviceFirmwareVersion">the firmware version of the target physical device</param>
        /// <param name="DTMFirmwareVersion">the firmware version of the dtm</param>
        /// <returns>
        /// true if the user accept the downgrading operation
        /// false if the user prefen to be warned later ( in the dtm configuration page )or not warned at all  
        /// </returns>
        public bool DisplayForwardCompatibilityMessage(string deviceFirmwareVersion, string DTMFirmwareVersion)
        {
            bool response = false;
            if (deviceBrick != null)
            {

                // Arguments go in this order: device version first, then DTM version. A null
                // result, like a null brick, gives false.
                object[] obj = deviceBrick.functionManager.DisplayComplexDialogBox(RESULT_DIALOG, new object[] { deviceFirmwareVersion, DTMFirmwareVersion });

                if (obj != null)
                {
                    // Entry 0 must be an int: 0 means refused, and any other value counts as
                    // accepted.
                    if (((int)obj[0] == 0))
                    {
                        response = false;
                    }
                    else { response = true; }
                }
            }

            return response;
        }
    }
}
