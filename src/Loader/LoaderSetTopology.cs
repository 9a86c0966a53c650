/*
 * Copies the drive identification values from an imported loader file into the temporary drive
 * topology (System_Temp/Drive_Temp). The compatibility string is decoded into one 16-bit value per
 * entry of _CompatAttributes. The VGP value is then checked against the largest value listed for
 * Drive_VGP. When the file asks for more, a dialog lets the user accept the lower supported value.
 * While these attributes change, the environment's CurrentUC attribute is switched to
 * LoaderAction, and it is restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using DD.SysDev.System;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Valorizations.Model;

namespace ATV32SystemServices.Loader
{
    /// <summary>
    /// Service de SynchronousService du produit
    /// </summary>
    public class LoaderSetTopology : SynchronousService
	{
		#region Constants

        private const string _Model = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp";

        /// <summary>
        /// Order matters: entry i receives the i-th 16-bit value of the compatibility data. Index
        /// 13 must remain Drive_VGP, because the VGP check reads and replaces parsedData[13] and
        /// writes _CompatAttributes[13].
        /// </summary>
        private static readonly string[] _CompatAttributes = new string[]
        {
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_NCVfromLoader",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VCALfromLoader",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_C1CT",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_PWVU",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_CTVU",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_PN0",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_PN1",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_PN2",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_SPN", //对应CT09168,SPN32-Product Number
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_SFE1",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_SFE2",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_SFE3",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_SFE4",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VGP",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VFDC",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_O1CT", //对应CT09180
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_O1CG",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_BNVD",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_CTVD",
            "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_EBHT"
        };

        /// <summary>
        /// Property path to the list of allowed Drive_VGP values. Each item is parsed as a UInt16
        /// when the maximum is sought.
        /// </summary>
        private const string SUPPORTEDVGP = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VGP|PPT#SupportedValues";

        #endregion Constants

        /// <summary>
        /// the system device
        /// </summary>
        private readonly IDeviceBrick systemDevice;

        /// <summary>
        /// the drive devixe
        /// </summary>
        private DeviceBrick devBrick;

        /// <summary>
        /// Id of the dialog shown when the imported VGP exceeds the supported maximum. The dialog
        /// receives the firmware version and that maximum.
        /// </summary>
        private const string RESULT_DIALOG = "ForwardCompatLoaderFileId";
        private const string ATTRIBUTE_DRIVE_VERSION = "ATB#Drive_Firmware Version";
        private const string ATTRIBUTE_DISPLAYED_VERSION = "ATB#Drive_Displayed Version";

        
		/// <summary>
		/// Constructeur
		/// </summary>
		/// <param name="serviceOwner">Possesseur du service</param>
        public LoaderSetTopology(IArchitectureElement serviceOwner)
			: base("LoaderSetTopology", serviceOwner)
		{
			this.systemDevice = serviceOwner as IDeviceBrick;
            this.devBrick = systemDevice as DeviceBrick;
        }

		/// <summary>
		/// Service execution
		/// </summary>
		/// <param name="arguments">Service arguments</param>
		/// <returns>Service result</returns>
		protected override object[] DoExecute(params object[] arguments)
		{
            // A missing or wrongly typed first argument skips all changes, yet the service still
            // returns true.
            DeviceStructure importedDeviceStructure = arguments[0] is DeviceStructure ? arguments[0] as DeviceStructure : null;

            if (importedDeviceStructure != null)
			{
                /* CT08675
                 * Setting the current IHM UC introduces change to topology model. The topology settings are restored to their original values already in ExportLoaderData
                 */
                string currentUC = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#CurrentUC";
                IAttribute currentUCAttr = (IAttribute)this.systemDevice.ExtraDataParametersManager.GetElement(currentUC);
                string originalUC = currentUCAttr.AsString();
                // CurrentUC is held at LoaderAction while the identification attributes change,
                // and it is set back to its original text at the end.
                currentUCAttr.ChangeFromString(this, "LoaderAction");

                bool compatibilityMustBeImproved = false;
                Byte[] driveCompatData = HexaTool.HexaStringToByteArray(importedDeviceStructure.CompatibilityData);
                // Example: bytes 00 and 05 at positions 26 and 27 give parsedData[13] = 5, the
                // imported VGP.
                UInt16[] parsedData = parseCompatData(driveCompatData);
                UInt16 maxValueVGPSupported = 0;
                IAttribute attrToModify = null;

                // check if the lastest VGP detected in the active mode scan is superior or equal otherwise the number VGP in the drive.
                bool vgpdrive = TestListOfVGPSupported(parsedData, ref maxValueVGPSupported);

                if (!vgpdrive)
                {
                    if (this.devBrick != null)
                    {
                        // The supported maximum is written to Drive_VGP before the dialog. The
                        // loop below overwrites it with parsedData[13], which is either that
                        // maximum or the imported value.
                        attrToModify = this.systemDevice.ParametersManager.GetAttribute(_CompatAttributes[13]);
                        if (attrToModify != null)
                        {
                            attrToModify.ChangeFromString(this, maxValueVGPSupported.ToString());
                        }

                        string driveversion = GetFirmwareVersion(ATTRIBUTE_DRIVE_VERSION);

                        object[] result = this.devBrick.functionManager.DisplayComplexDialogBox(RESULT_DIALOG,
                            new object[] { driveversion, maxValueVGPSupported });
                        if (result != null)
                        {
                            // A first reply element of 0 rejects the lower VGP, and any other
                            // integer accepts it. A null reply, like a missing DeviceBrick, leaves
                            // the imported value in place.
                            if ((int)result[0] == 0)
                            {
                                vgpdrive = false;
                            }
                            else
                            {
                                vgpdrive = true;
                            }
                        }
                    }

                    if (vgpdrive)
                    {
                        // Accepted: the supported maximum replaces the imported VGP, so with the
                        // example above 5 becomes 3 and the loop writes 3 to Drive_VGP.
                        parsedData[13] = maxValueVGPSupported;
                    }
                }

                for (int i = 0; i < _CompatAttributes.Length; i++)
                {
                    attrToModify = this.systemDevice.ParametersManager.GetAttribute(_CompatAttributes[i]);
                    if (attrToModify != null)
                    {
                        // Each value is written as decimal text. An attribute that cannot be found
                        // is skipped without affecting the others.
                        attrToModify.ChangeFromString(this, parsedData[i].ToString());
                    }
                 }

                // restore the initial value of current UC
                currentUCAttr.ChangeFromString(this, originalUC);
			}
			return new object[] { true };
		}

        /// <summary>
        /// Appends the attribute segment to the Drive_Identification path in the temporary topology
        /// and returns its text. It returns an empty string when no such attribute exists.
        /// </summary>
        private string GetFirmwareVersion(string attributeName)
        {
            string firmwareVersion = string.Empty;
            IAttribute attr = this.systemDevice.ParametersManager.GetAttribute(
                "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|" + attributeName);
            if (attr != null)
            {
                firmwareVersion = attr.AsString();
            }
            return firmwareVersion;
        }

        /// <summary>
        /// Test the number VGP supported is suppirior to the VGP drive
        /// </summary>
        /// <param name="driveCompatData">drive compat</param>
        /// <param name="maxValueVGPSupported">MaxValue VGL supported</param>
        /// <returns>compliant or not</returns>
        private bool TestListOfVGPSupported(UInt16[] driveCompatData, ref UInt16 maxValueVGPSupported)
        {
            bool result = false;
            UInt16 value;

            IAttribute ListOfVGP = this.systemDevice.ParametersManager.GetAttribute(SUPPORTEDVGP);
            if (ListOfVGP != null)
            {
                List<string> items = (List<string>)ListOfVGP.AsObject();
                // search the maximum value
                foreach (string valueStr in items)
                {
                    // A failed parse sets value to 0, so an unreadable item never raises the
                    // maximum. The maximum only ever increases from the value the caller passed
                    // in.
                    UInt16.TryParse(valueStr, out value);
                    if (value > maxValueVGPSupported) maxValueVGPSupported = value;
                }
            }

            // With no supported list, the maximum stays at its starting value of 0 from DoExecute,
            // so only an imported VGP of 0 passes.
            if (maxValueVGPSupported >= driveCompatData[13])
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Parse a byte array with UInt16 data of compatibility data
        /// </summary>
        /// <param name="compatData">compatibility data</param>
        /// <returns>array of UInt16</returns>
        private UInt16[] parseCompatData(Byte[] compatData)
        {
            // The result always has one slot per compatibility attribute. Slots the loop does not
            // reach keep 0.
            UInt16[] returnValue = new UInt16[_CompatAttributes.Length];
            Byte[] aux = new Byte[2];

            for (int i = 0; i < _CompatAttributes.Length; i++)
            {
                if ((i * 2) + 1 >= compatData.Length)
                {
                    break;
                }
                // Drive format puts the high byte first. For example, data[2i] and data[2i+1] = 12
                // and 34 are swapped into aux = 34, 12, which BitConverter on a little-endian host
                // reads as 0x1234.
                aux[0] = compatData[(i * 2) + 1]; // UInt16 in Drive format is like this ( data[n+1], data[n] )
                aux[1] = compatData[(i * 2)];
                returnValue[i] = BitConverter.ToUInt16(aux, 0);
            }

            return returnValue;
        }
	}
}
