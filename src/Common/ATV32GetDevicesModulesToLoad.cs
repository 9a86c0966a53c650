/*
 * Describes the possible configurations of an ATV32 drive and of the board in its option slot for
 * the inherited GetDevicesModulesToLoad logic. Each configuration is a named module plus the
 * temporary-topology attribute values it lists. RegisterTopologyData fills the inherited
 * topologyModulesList with 28 TopologyModule entries: 16 drive modules aimed at the drive's
 * DeviceModuleToLoad attribute and 12 option-board modules aimed at the ATV32OB one. Each entry
 * takes its values from a private builder that formats the path templates below with "Drive" or
 * "ATV32OB" and pairs each path with a list of strings. Once registration is done, BeforeExecute
 * gives an empty drive IsStandardMode attribute a default based on the environment switch mode,
 * then returns the base result.
 */
using System.Collections.Generic;
using DD.SysDev.Architecture;
using DD.SysDev.System;

using ParametersManager.Valorizations.Attributes;

namespace ATV32SystemServices.Common
{
    /// <summary>
    /// Two inherited members carry the shared state: topologyModulesList receives every registered
    /// module, and systemDevice supplies the two parameter stores that BeforeExecute reads and
    /// writes.
    /// </summary>
    class ATV32GetDevicesModulesToLoad : GetDevicesModulesToLoad
    {
        #region Constantes

        private const string PATH_TMP_IDENTIFICATION = "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|PRM#{0}_Identification|";

        private const string PATH_TMP_OB_IDENTIFICATION = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#{0}_Temp|PRM#{0}_Identification|";
        private const string PATH_TMP_EB_IDENTIFICATION = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#{0}_Temp|PRM#{0}_Identification|";

        /// <summary>
        /// Drive identification templates use {0} three times, so
        /// string.Format(REFERENCE_SELECTED_ITEM_PATH, "Drive") yields
        /// MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_Reference.
        /// These four templates sit directly under System_Temp, one level above the option-board
        /// templates further down.
        /// </summary>
        private const string REFERENCE_SELECTED_ITEM_PATH = "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_Reference";
        /// <summary>
        /// Formatted with "Drive", this ends in ATB#Drive_VGP. Every drive builder pairs it with a
        /// single-digit text.
        /// </summary>
        private const string FIRMWARE_VERSIONGP_SELECTED_ITEM_PATH = "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_VGP";
        /// <summary>
        /// Formatted with "Drive", this produces exactly the literal path read in BeforeExecute.
        /// The default written there therefore lands on the attribute whose value the drive modules
        /// list as YES or NO.
        /// </summary>
        private const string STANDARD_SELECTED_ITEM_PATH = "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_IsStandardMode";
        /// <summary>
        /// The attribute name keeps its space, so the formatted path ends in ATB#Drive_Firmware
        /// Version.
        /// </summary>
        private const string FIRMWARE_VERSION_SELECTED_ITEM_PATH = "MDL#Topology|CFG#System_Temp|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_Firmware Version";

        /// <summary>
        /// Option-board templates nest one level deeper, inside Drive_Temp. With "ATV32OB", the
        /// name path becomes
        /// MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#ATV32OB_Temp|PRM#ATV32OB_Identification|ATB#ATV32OB_Name.
        /// </summary>
        private const string NAME_SELECTED_ITEM_PATH = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_Name";
        /// <summary>
        /// The option board's mode attribute is separate from the drive's own IsStandardMode
        /// attribute. Only the EtherNet, Profinet and RS422 builders list a value for it.
        /// </summary>
        private const string OPTIONBOARD_STANDARD_SELECTED_ITEM_PATH = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_IsStandardMode";

        /// <summary>
        /// These two hold the same text as NAME_SELECTED_ITEM_PATH and
        /// OPTIONBOARD_STANDARD_SELECTED_ITEM_PATH. The RS422 builder, which formats them with
        /// "ATV32OB", therefore targets the same name and mode attributes as the other option-board
        /// builders.
        /// </summary>
        private const string NAME_EBSELECTED_ITEM_PATH = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_Name";
        private const string ENCODERBOARD_STANDARD_SELECTED_ITEM_PATH = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#{0}_Temp|PRM#{0}_Identification|ATB#{0}_IsStandardMode";

        /// <summary>
        /// These are the values substituted for {0}. "Drive" selects the drive identification block
        /// under System_Temp, and "ATV32OB" selects the option-board block under Drive_Temp.
        /// </summary>
        private const string DRIVE_ATV32 = "Drive";
        private const string DRIVE_ATV32OB = "ATV32OB";

        /// <summary>
        /// These are the destination attributes handed to each TopologyModule. The first is shared
        /// by all 16 drive modules, and the second by all 12 option-board modules, the RS422 one
        /// included.
        /// </summary>
        private const string DriveAtv32_Path = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|ATB#DeviceModuleToLoad";
        private const string DriveAtv32OB_Path = "MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|CFG#ATV32OB_Temp|ATB#DeviceModuleToLoad";

        /// <summary>
        /// These are the text values of the IsStandardMode attributes. Modules whose name ends in
        /// Standard list YES and their counterparts list NO. BeforeExecute writes one of the two
        /// when the drive attribute is empty.
        /// </summary>
        private const string STANDARD_MODE = "YES";
        private const string EXPERT_MODE = "NO";

        #endregion

        #region Variables
        #endregion

        #region Constructeur

        /// <summary>
        /// Constructeur ATV32GetDevicesModulesToLoad
        /// </summary>
        /// <param name="serviceOwner">Service owner</param>
        public ATV32GetDevicesModulesToLoad(IDeviceBrick serviceOwner)
            : base(serviceOwner)
        {
        }
        #endregion

        #region Methodes
        /// <summary>
        /// Registers the topology data.
        /// </summary>
        protected override void RegisterTopologyData()
        {
            // Drive modules come in pairs, one pair per generation. Within a pair, the reference
            // list, VGP value and firmware text are identical, and only the IsStandardMode value
            // differs: NO for the plain name, YES for the Standard one. For example, Drive.V1 and
            // Drive.V1Standard differ in that single parameter.
            topologyModulesList.Add(new TopologyModule("Drive.V1", DriveAtv32_Path, new TopologyConfiguration(DriveAtv32_v1())));
            topologyModulesList.Add(new TopologyModule("Drive.V1Standard", DriveAtv32_Path, new TopologyConfiguration(DriveAtv32_v1Standard())));
            topologyModulesList.Add(new TopologyModule("Drive.V2", DriveAtv32_Path, new TopologyConfiguration(DriveAtv32_v2())));
            topologyModulesList.Add(new TopologyModule("Drive.V2Standard", DriveAtv32_Path, new TopologyConfiguration(DriveAtv32_v2Standard())));
            topologyModulesList.Add(new TopologyModule("Drive.V3", DriveAtv32_Path, new TopologyConfiguration(DriveAtv32_v3())));
            topologyModulesList.Add(new TopologyModule("Drive.V3Standard", DriveAtv32_Path, new TopologyConfiguration(DriveAtv32_v3Standard())));
            topologyModulesList.Add(new TopologyModule("Drive.V4", DriveAtv32_Path, new TopologyConfiguration(DriveAtv32_v4())));
            topologyModulesList.Add(new TopologyModule("Drive.V4Standard", DriveAtv32_Path, new TopologyConfiguration(DriveAtv32_v4Standard())));
            topologyModulesList.Add(new TopologyModule("Drive.V5", DriveAtv32_Path, new TopologyConfiguration(DriveAtv32_v5())));
            topologyModulesList.Add(new TopologyModule("Drive.V5Standard", DriveAtv32_Path, new TopologyConfiguration(DriveAtv32_v5Standard())));
            topologyModulesList.Add(new TopologyModule("Drive.V6", DriveAtv32_Path, new TopologyConfiguration(DriveAtv32_v6())));
            topologyModulesList.Add(new TopologyModule("Drive.V6Standard", DriveAtv32_Path, new TopologyConfiguration(DriveAtv32_v6Standard())));
            topologyModulesList.Add(new TopologyModule("Drive.V8", DriveAtv32_Path, new TopologyConfiguration(DriveAtv32_v8())));
            topologyModulesList.Add(new TopologyModule("Drive.V8Standard", DriveAtv32_Path, new TopologyConfiguration(DriveAtv32_v8Standard())));
            topologyModulesList.Add(new TopologyModule("Drive.V9", DriveAtv32_Path, new TopologyConfiguration(DriveAtv32_v9())));
            topologyModulesList.Add(new TopologyModule("Drive.V9Standard", DriveAtv32_Path, new TopologyConfiguration(DriveAtv32_v9Standard())));
            // From here on, the modules target the option-slot attribute. The None, DeviceNet,
            // EtherCAT, Profibus and three CANopen entries list only a board name, so they differ
            // from each other by that name alone.
            topologyModulesList.Add(new TopologyModule("None.v1", DriveAtv32OB_Path, new TopologyConfiguration(DriveAtv32OBEmpty_v1())));
            topologyModulesList.Add(new TopologyModule("ATV32Dtm.OB.DeviceNet.v1", DriveAtv32OB_Path, new TopologyConfiguration(DriveAtv32OBDevicenet_v1())));
            topologyModulesList.Add(new TopologyModule("ATV32Dtm.OB.EtherNet.v1", DriveAtv32OB_Path, new TopologyConfiguration(DriveAtv32OBEtherNet_v1())));
            topologyModulesList.Add(new TopologyModule("ATV32Dtm.OB.EtherNet.v1Standard", DriveAtv32OB_Path, new TopologyConfiguration(DriveAtv32OBEtherNet_v1Standard())));
            topologyModulesList.Add(new TopologyModule("ATV32Dtm.OB.EtherCAT.v1", DriveAtv32OB_Path, new TopologyConfiguration(DriveAtv32OBEtherCAT_v1())));
            topologyModulesList.Add(new TopologyModule("ATV32Dtm.OB.ProfibusDPV.v1", DriveAtv32OB_Path, new TopologyConfiguration(DriveAtv32OBProfibusDPV_v1())));
            // The three CANopen modules share one destination path and differ only in the name
            // text their builders list.
            topologyModulesList.Add(new TopologyModule("ATV32Dtm.OB.CANopen.DaisyChain", DriveAtv32OB_Path, new TopologyConfiguration(DriveAtv32OBCANopenDaisyChain())));
            topologyModulesList.Add(new TopologyModule("ATV32Dtm.OB.CANopen.SUBDConnector", DriveAtv32OB_Path, new TopologyConfiguration(DriveAtv32OBCANopenSUBDConnector())));
            topologyModulesList.Add(new TopologyModule("ATV32Dtm.OB.CANopen.Terminals", DriveAtv32OB_Path, new TopologyConfiguration(DriveAtv32OBCANopenTerminals())));
            topologyModulesList.Add(new TopologyModule("ATV32Dtm.OB.Profinet.v1", DriveAtv32OB_Path, new TopologyConfiguration(DriveAtv32OBProfinet_v1())));
            topologyModulesList.Add(new TopologyModule("ATV32Dtm.OB.Profinet.v1.Standard", DriveAtv32OB_Path, new TopologyConfiguration(DriveAtv32OBProfinet_v1Standard())));
            // The RS422 module is registered last. Besides its name, it lists an expert-mode value
            // built from the encoder-board path constants.
            topologyModulesList.Add(new TopologyModule("ATV32Dtm.OB.RS422_5V.v1", DriveAtv32OB_Path, new TopologyConfiguration(DriveATV32OBRS4225V_v1())));
            // This runs after every Add, so the mode default is applied as part of registration.
            // The bool it returns is not used here.
            BeforeExecute();
        }

        /// <summary>
        /// Builds the RS422 option-board parameters: the name attribute listing "RS422 5 Volts" and
        /// the option-board mode attribute listing NO, both formatted with "ATV32OB".
        /// </summary>
        private IEnumerable<TopologyParameter> DriveATV32OBRS4225V_v1()
        {
            List<string> LrefsList = new List<string> { "RS422 5 Volts" };
            List<string> LmodeList = new List<string> { EXPERT_MODE };
            List<string> LumeriCodeList = new List<string> {
                "RS422 5 Volts"
            };
            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            // Both formatted paths resolve inside CFG#Drive_Temp|CFG#ATV32OB_Temp, the same block
            // the other option-board builders fill.
            string identification_name = string.Format(NAME_EBSELECTED_ITEM_PATH, DRIVE_ATV32OB);
            string mode_name = string.Format(ENCODERBOARD_STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32OB);
            // The name parameter is added before the mode parameter, the same order the EtherNet
            // and Profinet builders use.
            topologyParametersList.Add(new TopologyParameter(identification_name, LrefsList));
            topologyParametersList.Add(new TopologyParameter(mode_name, LmodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Gives the drive IsStandardMode attribute a default before the base implementation runs.
        /// The attribute is changed only when it reads as an empty string: it becomes NO if the
        /// environment switch mode is EXPERT_ONLY, and YES for any other switch-mode value. A value
        /// that is already set, including one written by an earlier call, is left as it is, so
        /// calling this again writes nothing new.
        /// </summary>
        public override bool BeforeExecute()
        {
            // Without a system device there are no stores to read, and the method goes straight to
            // the base implementation.
            if (systemDevice != null)
            {
                // The switch mode is read from the extra-data store, while the drive mode below
                // comes from the main parameter store. Both lookups must return an attribute
                // before anything is written.
                IAttribute switchModeAttribute = systemDevice.ExtraDataParametersManager.GetAttribute("MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#SwitchMode");
                // This literal is STANDARD_SELECTED_ITEM_PATH formatted with DRIVE_ATV32. Only the
                // drive's mode attribute gets a default here; the option-board IsStandardMode
                // attribute under ATV32OB_Temp is not read or changed.
                IAttribute driveAttribute = systemDevice.ParametersManager.GetAttribute("MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_IsStandardMode");

                // If either attribute is missing, nothing is written and the base call still runs.
                if (switchModeAttribute != null && driveAttribute != null)
                {
                    string modeValue = driveAttribute.AsString();
                    // A null value is skipped, as is any non-empty one. Only an empty string is
                    // treated as not yet chosen.
                    if (modeValue != null && modeValue == string.Empty)
                    {
                        string tmpModeValue = switchModeAttribute.AsString();
                        // The comparison is exact and case-sensitive. "EXPERT_ONLY" gives NO,
                        // while "expert_only", an empty text or a null read all fall to the else
                        // branch and give YES.
                        if (tmpModeValue == "EXPERT_ONLY")
                        {
                            // ChangeFrom receives this instance together with the new text.
                            driveAttribute.ChangeFrom(this, EXPERT_MODE);
                        }
                        else
                        {
                            // Every switch mode other than EXPERT_ONLY defaults the drive to YES.
                            driveAttribute.ChangeFrom(this, STANDARD_MODE);
                        }
                    }
                }
            }

            // The base result is returned whether or not a default was written above.
            return base.BeforeExecute();
        }

        /// <summary>
        /// Builds the Drive.V1Standard parameters: the 19 drive references, VGP "1", mode YES and
        /// firmware text "V1.2IEXX", each bound to its Drive identification path.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32_v1Standard()
        {
            // There are 19 references, seven ending in M2 and twelve ending in N4. Every drive
            // builder repeats this same list, so a change here must be copied into all 16 builders
            // to keep them aligned.
            List<string> LrefsList = new List<string> { "ATV32H018M2", "ATV32H037M2", "ATV32H055M2", "ATV32H075M2", "ATV32HU11M2", "ATV32HU15M2", "ATV32HU22M2", "ATV32H037N4", "ATV32H055N4", "ATV32H075N4", "ATV32HU11N4", "ATV32HU15N4", "ATV32HU22N4", "ATV32HU30N4", "ATV32HU40N4", "ATV32HU55N4", "ATV32HU75N4", "ATV32HD11N4", "ATV32HD15N4" };
			// Apart from the reference list, each list holds one value, so the VGP, mode and
			// firmware attributes each get a single accepted text.
			List<string> LvgpList = new List<string> { "1" };
			// This single value is all that separates this builder from DriveAtv32_v1.
			List<string> LmodeList = new List<string> { STANDARD_MODE };
			List<string> LumeriCodeList = new List<string> {
            "V1.2IEXX"};

            // Four parameters are added, in the order reference, VGP, mode, firmware version.
            // Every drive builder follows this order.
            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            // All four paths are formatted with "Drive". For example, the VGP path becomes
            // MDL#Topology|CFG#System_Temp|CFG#Drive_Temp|PRM#Drive_Identification|ATB#Drive_VGP.
            string reference_path = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersionGP_Path = string.Format(FIRMWARE_VERSIONGP_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string mode_path = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersion_path = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV32);

            topologyParametersList.Add(new TopologyParameter(reference_path, LrefsList));
			topologyParametersList.Add(new TopologyParameter(firmwareVersionGP_Path, LvgpList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersion_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the parameters for Drive.V1. They match DriveAtv32_v1Standard except for the mode
        /// list, which holds NO.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32_v1()
        {
            List<string> LrefsList = new List<string> { "ATV32H018M2", "ATV32H037M2", "ATV32H055M2", "ATV32H075M2", "ATV32HU11M2", "ATV32HU15M2", "ATV32HU22M2", "ATV32H037N4", "ATV32H055N4", "ATV32H075N4", "ATV32HU11N4", "ATV32HU15N4", "ATV32HU22N4", "ATV32HU30N4", "ATV32HU40N4", "ATV32HU55N4", "ATV32HU75N4", "ATV32HD11N4", "ATV32HD15N4" };
			List<string> LvgpList = new List<string> { "1" };
            List<string> LmodeList = new List<string> { EXPERT_MODE };
			List<string> LumeriCodeList = new List<string> {
            "V1.2IEXX"};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string reference_path = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersionGP_Path = string.Format(FIRMWARE_VERSIONGP_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string mode_path = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersion_path = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV32);

            topologyParametersList.Add(new TopologyParameter(reference_path, LrefsList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersionGP_Path, LvgpList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersion_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the Drive.V2Standard parameters: VGP "2", firmware "V1.3IEXX" and mode YES, with
        /// the same references and path layout as the V1 builders.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32_v2Standard()
        {
            List<string> LrefsList = new List<string> { "ATV32H018M2", "ATV32H037M2", "ATV32H055M2", "ATV32H075M2", "ATV32HU11M2", "ATV32HU15M2", "ATV32HU22M2", "ATV32H037N4", "ATV32H055N4", "ATV32H075N4", "ATV32HU11N4", "ATV32HU15N4", "ATV32HU22N4", "ATV32HU30N4", "ATV32HU40N4", "ATV32HU55N4", "ATV32HU75N4", "ATV32HD11N4", "ATV32HD15N4" };
            List<string> LvgpList = new List<string> { "2" };
			List<string> LmodeList = new List<string> { STANDARD_MODE };
			List<string> LumeriCodeList = new List<string> {
            "V1.3IEXX"};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string reference_path = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersionGP_Path = string.Format(FIRMWARE_VERSIONGP_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string mode_path = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersion_path = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV32);

            topologyParametersList.Add(new TopologyParameter(reference_path, LrefsList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersionGP_Path, LvgpList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersion_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the Drive.V2 parameters, the same as DriveAtv32_v2Standard but with mode NO.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32_v2()
        {
            List<string> LrefsList = new List<string> { "ATV32H018M2", "ATV32H037M2", "ATV32H055M2", "ATV32H075M2", "ATV32HU11M2", "ATV32HU15M2", "ATV32HU22M2", "ATV32H037N4", "ATV32H055N4", "ATV32H075N4", "ATV32HU11N4", "ATV32HU15N4", "ATV32HU22N4", "ATV32HU30N4", "ATV32HU40N4", "ATV32HU55N4", "ATV32HU75N4", "ATV32HD11N4", "ATV32HD15N4" };
            List<string> LvgpList = new List<string> { "2" };
			List<string> LmodeList = new List<string> { EXPERT_MODE };
			List<string> LumeriCodeList = new List<string> {
            "V1.3IEXX"};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string reference_path = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersionGP_Path = string.Format(FIRMWARE_VERSIONGP_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string mode_path = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersion_path = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV32);

            topologyParametersList.Add(new TopologyParameter(reference_path, LrefsList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersionGP_Path, LvgpList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersion_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the Drive.V3 parameters: VGP "4", firmware "V1.5IEXX" and mode NO, with the
        /// shared reference list.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32_v3()
        {
            List<string> LrefsList = new List<string> { "ATV32H018M2", "ATV32H037M2", "ATV32H055M2", "ATV32H075M2", "ATV32HU11M2", "ATV32HU15M2", "ATV32HU22M2", "ATV32H037N4", "ATV32H055N4", "ATV32H075N4", "ATV32HU11N4", "ATV32HU15N4", "ATV32HU22N4", "ATV32HU30N4", "ATV32HU40N4", "ATV32HU55N4", "ATV32HU75N4", "ATV32HD11N4", "ATV32HD15N4" };
            // From this generation on, the VGP text is not the generation number: V3 lists "4", V4
            // "5", V5 "6" and V6 "7", then V8 lists "8" and V9 "9".
            List<string> LvgpList = new List<string> { "4" };
			List<string> LmodeList = new List<string> { EXPERT_MODE };
			List<string> LumeriCodeList = new List<string> {
            "V1.5IEXX"};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string reference_path = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersionGP_Path = string.Format(FIRMWARE_VERSIONGP_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string mode_path = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersion_path = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV32);

            topologyParametersList.Add(new TopologyParameter(reference_path, LrefsList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersionGP_Path, LvgpList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersion_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the Drive.V3Standard parameters, identical to DriveAtv32_v3 except that the mode
        /// list holds YES.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32_v3Standard()
        {
            List<string> LrefsList = new List<string> { "ATV32H018M2", "ATV32H037M2", "ATV32H055M2", "ATV32H075M2", "ATV32HU11M2", "ATV32HU15M2", "ATV32HU22M2", "ATV32H037N4", "ATV32H055N4", "ATV32H075N4", "ATV32HU11N4", "ATV32HU15N4", "ATV32HU22N4", "ATV32HU30N4", "ATV32HU40N4", "ATV32HU55N4", "ATV32HU75N4", "ATV32HD11N4", "ATV32HD15N4" };
            List<string> LvgpList = new List<string> { "4" };
			List<string> LmodeList = new List<string> { STANDARD_MODE };
			List<string> LumeriCodeList = new List<string> {
            "V1.5IEXX"};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string reference_path = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersionGP_Path = string.Format(FIRMWARE_VERSIONGP_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string mode_path = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersion_path = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV32);

            topologyParametersList.Add(new TopologyParameter(reference_path, LrefsList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersionGP_Path, LvgpList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersion_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the Drive.V4 parameters: VGP "5", firmware "V1.8IEXX" and mode NO.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32_v4()
        {
            List<string> LrefsList = new List<string> { "ATV32H018M2", "ATV32H037M2", "ATV32H055M2", "ATV32H075M2", "ATV32HU11M2", "ATV32HU15M2", "ATV32HU22M2", "ATV32H037N4", "ATV32H055N4", "ATV32H075N4", "ATV32HU11N4", "ATV32HU15N4", "ATV32HU22N4", "ATV32HU30N4", "ATV32HU40N4", "ATV32HU55N4", "ATV32HU75N4", "ATV32HD11N4", "ATV32HD15N4" };
            List<string> LvgpList = new List<string> { "5" };
			List<string> LmodeList = new List<string> { EXPERT_MODE };
			List<string> LumeriCodeList = new List<string> {
            "V1.8IEXX"};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string reference_path = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersionGP_Path = string.Format(FIRMWARE_VERSIONGP_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string mode_path = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersion_path = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV32);

            topologyParametersList.Add(new TopologyParameter(reference_path, LrefsList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersionGP_Path, LvgpList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersion_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the Drive.V4Standard parameters, matching DriveAtv32_v4 with mode YES.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32_v4Standard()
        {
            List<string> LrefsList = new List<string> { "ATV32H018M2", "ATV32H037M2", "ATV32H055M2", "ATV32H075M2", "ATV32HU11M2", "ATV32HU15M2", "ATV32HU22M2", "ATV32H037N4", "ATV32H055N4", "ATV32H075N4", "ATV32HU11N4", "ATV32HU15N4", "ATV32HU22N4", "ATV32HU30N4", "ATV32HU40N4", "ATV32HU55N4", "ATV32HU75N4", "ATV32HD11N4", "ATV32HD15N4" };
            List<string> LvgpList = new List<string> { "5" };
			List<string> LmodeList = new List<string> { STANDARD_MODE };
			List<string> LumeriCodeList = new List<string> {
            "V1.8IEXX"};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string reference_path = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersionGP_Path = string.Format(FIRMWARE_VERSIONGP_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string mode_path = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersion_path = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV32);

            topologyParametersList.Add(new TopologyParameter(reference_path, LrefsList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersionGP_Path, LvgpList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersion_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the Drive.V5 parameters: VGP "6", firmware "V2.1IEXX" and mode NO.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32_v5()
        {
            List<string> LrefsList = new List<string> { "ATV32H018M2", "ATV32H037M2", "ATV32H055M2", "ATV32H075M2", "ATV32HU11M2", "ATV32HU15M2", "ATV32HU22M2", "ATV32H037N4", "ATV32H055N4", "ATV32H075N4", "ATV32HU11N4", "ATV32HU15N4", "ATV32HU22N4", "ATV32HU30N4", "ATV32HU40N4", "ATV32HU55N4", "ATV32HU75N4", "ATV32HD11N4", "ATV32HD15N4" };
            List<string> LvgpList = new List<string> { "6" };
			List<string> LmodeList = new List<string> { EXPERT_MODE };
            List<string> LumeriCodeList = new List<string> {
            "V2.1IEXX"};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string reference_path = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersionGP_Path = string.Format(FIRMWARE_VERSIONGP_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string mode_path = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersion_path = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV32);

            topologyParametersList.Add(new TopologyParameter(reference_path, LrefsList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersionGP_Path, LvgpList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersion_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the Drive.V5Standard parameters, matching DriveAtv32_v5 with mode YES.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32_v5Standard()
        {
            List<string> LrefsList = new List<string> { "ATV32H018M2", "ATV32H037M2", "ATV32H055M2", "ATV32H075M2", "ATV32HU11M2", "ATV32HU15M2", "ATV32HU22M2", "ATV32H037N4", "ATV32H055N4", "ATV32H075N4", "ATV32HU11N4", "ATV32HU15N4", "ATV32HU22N4", "ATV32HU30N4", "ATV32HU40N4", "ATV32HU55N4", "ATV32HU75N4", "ATV32HD11N4", "ATV32HD15N4" };
            List<string> LvgpList = new List<string> { "6" };
			List<string> LmodeList = new List<string> { STANDARD_MODE };
			List<string> LumeriCodeList = new List<string> {
            "V2.1IEXX"};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string reference_path = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersionGP_Path = string.Format(FIRMWARE_VERSIONGP_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string mode_path = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersion_path = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV32);

            topologyParametersList.Add(new TopologyParameter(reference_path, LrefsList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersionGP_Path, LvgpList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersion_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the Drive.V6 parameters: VGP "7", firmware "V2.3IEXX" and mode NO.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32_v6()
        {
            List<string> LrefsList = new List<string> { "ATV32H018M2", "ATV32H037M2", "ATV32H055M2", "ATV32H075M2", "ATV32HU11M2", "ATV32HU15M2", "ATV32HU22M2", "ATV32H037N4", "ATV32H055N4", "ATV32H075N4", "ATV32HU11N4", "ATV32HU15N4", "ATV32HU22N4", "ATV32HU30N4", "ATV32HU40N4", "ATV32HU55N4", "ATV32HU75N4", "ATV32HD11N4", "ATV32HD15N4" };
            List<string> LvgpList = new List<string> { "7" };
			List<string> LmodeList = new List<string> { EXPERT_MODE };
			List<string> LumeriCodeList = new List<string> {
            "V2.3IEXX"};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string reference_path = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersionGP_Path = string.Format(FIRMWARE_VERSIONGP_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string mode_path = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersion_path = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV32);

            topologyParametersList.Add(new TopologyParameter(reference_path, LrefsList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersionGP_Path, LvgpList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersion_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the Drive.V6Standard parameters, matching DriveAtv32_v6 with mode YES.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32_v6Standard()
        {
            List<string> LrefsList = new List<string> { "ATV32H018M2", "ATV32H037M2", "ATV32H055M2", "ATV32H075M2", "ATV32HU11M2", "ATV32HU15M2", "ATV32HU22M2", "ATV32H037N4", "ATV32H055N4", "ATV32H075N4", "ATV32HU11N4", "ATV32HU15N4", "ATV32HU22N4", "ATV32HU30N4", "ATV32HU40N4", "ATV32HU55N4", "ATV32HU75N4", "ATV32HD11N4", "ATV32HD15N4" };
            List<string> LvgpList = new List<string> { "7" };
			List<string> LmodeList = new List<string> { STANDARD_MODE };
			List<string> LumeriCodeList = new List<string> {
            "V2.3IEXX"};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string reference_path = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersionGP_Path = string.Format(FIRMWARE_VERSIONGP_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string mode_path = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersion_path = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV32);

            topologyParametersList.Add(new TopologyParameter(reference_path, LrefsList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersionGP_Path, LvgpList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersion_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the Drive.V8 parameters: VGP "8", firmware "V2.5IEXX" and mode NO.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32_v8()
        {
            List<string> LrefsList = new List<string> { "ATV32H018M2", "ATV32H037M2", "ATV32H055M2", "ATV32H075M2", "ATV32HU11M2", "ATV32HU15M2", "ATV32HU22M2", "ATV32H037N4", "ATV32H055N4", "ATV32H075N4", "ATV32HU11N4", "ATV32HU15N4", "ATV32HU22N4", "ATV32HU30N4", "ATV32HU40N4", "ATV32HU55N4", "ATV32HU75N4", "ATV32HD11N4", "ATV32HD15N4" };
            List<string> LvgpList = new List<string> { "8" };
			List<string> LmodeList = new List<string> { EXPERT_MODE };
			List<string> LumeriCodeList = new List<string> {
            "V2.5IEXX"};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string reference_path = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersionGP_Path = string.Format(FIRMWARE_VERSIONGP_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string mode_path = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersion_path = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV32);

            topologyParametersList.Add(new TopologyParameter(reference_path, LrefsList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersionGP_Path, LvgpList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersion_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the Drive.V8Standard parameters, matching DriveAtv32_v8 with mode YES.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32_v8Standard()
        {
            List<string> LrefsList = new List<string> { "ATV32H018M2", "ATV32H037M2", "ATV32H055M2", "ATV32H075M2", "ATV32HU11M2", "ATV32HU15M2", "ATV32HU22M2", "ATV32H037N4", "ATV32H055N4", "ATV32H075N4", "ATV32HU11N4", "ATV32HU15N4", "ATV32HU22N4", "ATV32HU30N4", "ATV32HU40N4", "ATV32HU55N4", "ATV32HU75N4", "ATV32HD11N4", "ATV32HD15N4" };
            List<string> LvgpList = new List<string> { "8" };
			List<string> LmodeList = new List<string> { STANDARD_MODE };
			List<string> LumeriCodeList = new List<string> {
            "V2.5IEXX"};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string reference_path = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersionGP_Path = string.Format(FIRMWARE_VERSIONGP_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string mode_path = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersion_path = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV32);

            topologyParametersList.Add(new TopologyParameter(reference_path, LrefsList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersionGP_Path, LvgpList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersion_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the Drive.V9 parameters: VGP "9", firmware "V2.7IEXX" and mode NO.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32_v9()
        {
            List<string> LrefsList = new List<string> { "ATV32H018M2", "ATV32H037M2", "ATV32H055M2", "ATV32H075M2", "ATV32HU11M2", "ATV32HU15M2", "ATV32HU22M2", "ATV32H037N4", "ATV32H055N4", "ATV32H075N4", "ATV32HU11N4", "ATV32HU15N4", "ATV32HU22N4", "ATV32HU30N4", "ATV32HU40N4", "ATV32HU55N4", "ATV32HU75N4", "ATV32HD11N4", "ATV32HD15N4" };
            List<string> LvgpList = new List<string> { "9" };
			List<string> LmodeList = new List<string> { EXPERT_MODE };
			List<string> LumeriCodeList = new List<string> {
            "V2.7IEXX"};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string reference_path = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersionGP_Path = string.Format(FIRMWARE_VERSIONGP_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string mode_path = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersion_path = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV32);

            topologyParametersList.Add(new TopologyParameter(reference_path, LrefsList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersionGP_Path, LvgpList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersion_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the Drive.V9Standard parameters, matching DriveAtv32_v9 with mode YES. It is the
        /// last drive builder registered.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32_v9Standard()
        {
            List<string> LrefsList = new List<string> { "ATV32H018M2", "ATV32H037M2", "ATV32H055M2", "ATV32H075M2", "ATV32HU11M2", "ATV32HU15M2", "ATV32HU22M2", "ATV32H037N4", "ATV32H055N4", "ATV32H075N4", "ATV32HU11N4", "ATV32HU15N4", "ATV32HU22N4", "ATV32HU30N4", "ATV32HU40N4", "ATV32HU55N4", "ATV32HU75N4", "ATV32HD11N4", "ATV32HD15N4" };
            List<string> LvgpList = new List<string> { "9" };
			List<string> LmodeList = new List<string> { STANDARD_MODE };
			List<string> LumeriCodeList = new List<string> {
            "V2.7IEXX"};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string reference_path = string.Format(REFERENCE_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersionGP_Path = string.Format(FIRMWARE_VERSIONGP_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string mode_path = string.Format(STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32);
            string firmwareVersion_path = string.Format(FIRMWARE_VERSION_SELECTED_ITEM_PATH, DRIVE_ATV32);

            topologyParametersList.Add(new TopologyParameter(reference_path, LrefsList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersionGP_Path, LvgpList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));
            topologyParametersList.Add(new TopologyParameter(firmwareVersion_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the parameters for the None.v1 module: a single parameter binding the
        /// option-board name attribute to the text "None", with no mode parameter.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32OBEmpty_v1()
        {
            List<string> LumeriCodeList = new List<string> {
                "None"
            };

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            // The name path is formatted with "ATV32OB", so it points inside Drive_Temp at
            // ATB#ATV32OB_Name.
            string name_path = string.Format(NAME_SELECTED_ITEM_PATH, DRIVE_ATV32OB);
            topologyParametersList.Add(new TopologyParameter(name_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the DeviceNet board parameters: the name attribute alone, listing "DeviceNet".
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32OBDevicenet_v1()
        {
            List<string> LumeriCodeList = new List<string> {
                "DeviceNet"
            };

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string name_path = string.Format(NAME_SELECTED_ITEM_PATH, DRIVE_ATV32OB);
            topologyParametersList.Add(new TopologyParameter(name_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the expert variant of the "Modbus TCP - EtherNet IP" board: the board name plus a
        /// mode list holding NO, bound to the option board's own IsStandardMode path.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32OBEtherNet_v1()
        {
            List<string> LumeriCodeList = new List<string> {
				"Modbus TCP - EtherNet IP"
			};
            List<string> LmodeList = new List<string> { EXPERT_MODE };

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string name_path = string.Format(NAME_SELECTED_ITEM_PATH, DRIVE_ATV32OB);
            // With "ATV32OB", this resolves to the option board's own IsStandardMode attribute,
            // which sits next to the name attribute rather than in the drive block.
            string mode_path = string.Format(OPTIONBOARD_STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32OB);
            topologyParametersList.Add(new TopologyParameter(name_path, LumeriCodeList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the standard variant of the same board. It lists the same name as
        /// DriveAtv32OBEtherNet_v1 and differs only in the mode value YES, mirroring the drive
        /// pairs.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32OBEtherNet_v1Standard()
        {
            List<string> LumeriCodeList = new List<string> {
				"Modbus TCP - EtherNet IP"
			};
            List<string> LmodeList = new List<string> { STANDARD_MODE };

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string name_path = string.Format(NAME_SELECTED_ITEM_PATH, DRIVE_ATV32OB);
            string mode_path = string.Format(OPTIONBOARD_STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32OB);
            topologyParametersList.Add(new TopologyParameter(name_path, LumeriCodeList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the EtherCAT board parameters: a single name parameter listing "EtherCAT".
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32OBEtherCAT_v1()
        {
            List<string> LumeriCodeList = new List<string> {
				"EtherCAT"
			};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string name_path = string.Format(NAME_SELECTED_ITEM_PATH, DRIVE_ATV32OB);
            topologyParametersList.Add(new TopologyParameter(name_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the Profibus board parameters: a single name parameter listing "Profibus DPV1".
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32OBProfibusDPV_v1()
        {
            List<string> LumeriCodeList = new List<string> {
				"Profibus DPV1"
			};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string name_path = string.Format(NAME_SELECTED_ITEM_PATH, DRIVE_ATV32OB);
            topologyParametersList.Add(new TopologyParameter(name_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the CANopen daisy-chain variant, identified only by the name "CANopen Daisy
        /// Chain".
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32OBCANopenDaisyChain()
        {
            List<string> LumeriCodeList = new List<string> {
				"CANopen Daisy Chain"};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string name_path = string.Format(NAME_SELECTED_ITEM_PATH, DRIVE_ATV32OB);
            topologyParametersList.Add(new TopologyParameter(name_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the CANopen variant with the SUB-D connector, identified only by its name text.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32OBCANopenSUBDConnector()
        {
            List<string> LumeriCodeList = new List<string> {
				"CANopen (SUB-D connector)"};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string name_path = string.Format(NAME_SELECTED_ITEM_PATH, DRIVE_ATV32OB);
            topologyParametersList.Add(new TopologyParameter(name_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the CANopen variant wired to terminals, identified only by its name text.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32OBCANopenTerminals()
        {
            List<string> LumeriCodeList = new List<string> {
				"CANopen (Terminals)"};

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string name_path = string.Format(NAME_SELECTED_ITEM_PATH, DRIVE_ATV32OB);
            topologyParametersList.Add(new TopologyParameter(name_path, LumeriCodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the expert Profinet board parameters: the name "Profinet" and an option-board
        /// mode list holding NO.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32OBProfinet_v1()
        {
            List<string> LumeriCodeList = new List<string> {
				"Profinet"
			};
            List<string> LmodeList = new List<string> { EXPERT_MODE };

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string name_path = string.Format(NAME_SELECTED_ITEM_PATH, DRIVE_ATV32OB);
            string mode_path = string.Format(OPTIONBOARD_STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32OB);
            topologyParametersList.Add(new TopologyParameter(name_path, LumeriCodeList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));

            return topologyParametersList;
        }

        /// <summary>
        /// Builds the standard Profinet board parameters, the same as DriveAtv32OBProfinet_v1
        /// except for the mode value YES.
        /// </summary>
        private IEnumerable<TopologyParameter> DriveAtv32OBProfinet_v1Standard()
        {
            List<string> LumeriCodeList = new List<string> {
				"Profinet"
			};
            List<string> LmodeList = new List<string> { STANDARD_MODE };

            List<TopologyParameter> topologyParametersList = new List<TopologyParameter>();

            string name_path = string.Format(NAME_SELECTED_ITEM_PATH, DRIVE_ATV32OB);
            string mode_path = string.Format(OPTIONBOARD_STANDARD_SELECTED_ITEM_PATH, DRIVE_ATV32OB);
            topologyParametersList.Add(new TopologyParameter(name_path, LumeriCodeList));
            topologyParametersList.Add(new TopologyParameter(mode_path, LmodeList));

            return topologyParametersList;
        }
        #endregion
    }
}
