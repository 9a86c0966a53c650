/*
 * Imports a loader configuration file, given as XML text, into the system device. The run prepares
 * topology editing and reads the file version and then the DeviceStructure from the same reader.
 * It rejects the file only when the compatibility check reports a different device type id. Next,
 * it copies identification data into the temporary topology through SetTopologyPM and applies the
 * topology. Only then are sub-devices asked through DeviceCanImportService; the
 * LoaderConfigureDevices service writes the files, and DeviceAfterImportService results are ANDed
 * into the reply.
 */
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using DD.SysDev.Communication;
using DD.SysDev.System;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Attributes;

namespace ATV32SystemServices.Import
{
    /// <summary>
    /// Service d'import des donnees du loader du produit
    /// </summary>
    [DefaultService(true)]
    public class ImportLoaderDataProduct : ImportLoaderData
    {
        #region Constant data

        /// <summary>
        /// DeviceCanImportService service id
        /// </summary>
        private const string DEVICE_CAN_IMPORT_SERVICE_ID = "DeviceCanImportService";

        /// <summary>
        /// DeviceAfterImportService service id
        /// </summary>
        private const string DEVICE_AFTER_IMPORT_SERVICE_ID = "DeviceAfterImportService";
        /// <summary>
        /// LoaderConfigureDevices service id
        /// </summary>
        private const string LOADER_CONFIGURE_DEVICES_SERVICE_ID = "LoaderConfigureDevices";

        /// <summary>
        /// the drive version mode
        /// </summary>
        private bool isStandardMode = false;

        #endregion Constant data

        /// <summary>
        /// System device
        /// </summary>
        private readonly SystemDeviceBrick systemDevice;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceOwner">Service owner</param>
        public ImportLoaderDataProduct(IArchitectureElement serviceOwner)
            : base(serviceOwner as SystemDeviceBrick)
        {
            // Both the base class and this field receive the owner cast to SystemDeviceBrick, so
            // any other owner type leaves them null.
            systemDevice = serviceOwner as SystemDeviceBrick;
        }

        #region Service implementation

        /// <summary>
        /// Actions to do before service execution
        /// </summary>
        /// <returns>Result of service</returns>
        public override bool BeforeExecute()
        {
            return base.BeforeExecute();
        }

        /// <summary>
        /// Modify the Drive_ATTR#IsStandardMode in function of controller version
        /// </summary>
        /// <remarks>
        /// Quand Drive_ATTR#IsStandardMode passe de YES ? NO le ProjectLanguage n’est pas automatiquement recalcule comme nous laissons par defaut dans
        /// le metier l’API doit faire le travail contrairement aux autres DTMs (le metier fait ce travail)
        /// </remarks>
        private void CheckForDtmModeType()
        {
            if (systemDevice != null)
            {
                IAttribute driveIsStandartMode = systemDevice.ParametersManager.GetModel("Topology").GetConfiguration("System_Temp").GetSubConfiguration("Drive_Temp").GetParameter("Drive_Identification").GetAttribute("Drive_IsStandardMode");
                // Only an empty value is replaced with NO. A value already present in the
                // temporary topology is kept, and a missing attribute is ignored.
                if (driveIsStandartMode != null && driveIsStandartMode.AsString() == string.Empty)
                {
                    driveIsStandartMode.ChangeFrom(this, "NO");
                }
            }
        }
        /// <summary>
        /// Parse the Xml string content, check and apply to the parameter
        /// </summary>
        /// <param name="arguments">Service arguments</param>
        /// <returns>Service result</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            // Runs first, so an empty temporary mode attribute becomes NO before the topology is
            // prepared and applied.
            CheckForDtmModeType();

            object[] results = new object[] { false, string.Empty };
            // The first argument must be the whole loader file as a string. XmlReader is
            // forward-only, so the version must be read before the device data from the same
            // reader.
            XmlReader reader = XmlReader.Create(new StringReader((string)arguments[0]));

            systemDevice.PrepareForEditTopology(true);

            string version = GetLoaderConfigFileVersion(reader);

            DeviceStructure imDevice = GetConfigDataFromLoaderFile(reader, version);

            // Only COMPAT_DEV_TYPE_ID_DIFF stops the import. Every other CompatibilityTestResult
            // value lets it continue.
            if (CheckCompatibilityData(imDevice) != CompatibilityTestResult.COMPAT_DEV_TYPE_ID_DIFF)
            {
                results[0] = true;
            }

            if ((bool)results[0])
            {
                // SetTopologyPM's result decides whether the topology is applied. On false, the
                // reply stays false with an empty string and nothing is applied.
                results[0] = SetTopologyPM(imDevice);
            }

            if ((bool)results[0])
            {
                // The topology is applied before the import checks, so it stays applied even if a
                // device later refuses the import.
                systemDevice.ApplyTopology(true);

                // Now it is OK to Import Data to the device.
                if (CanImport(arguments))
                {
                    // The reply array is replaced by the LoaderConfigureDevices reply, which in
                    // the shown service is a single true, so the empty-string slot is dropped on
                    // this path.
                    results = systemDevice.ExecuteSynchronousDeviceService(LOADER_CONFIGURE_DEVICES_SERVICE_ID, imDevice);
                    bool allResults = (bool)results[0];
                    // The &= here does not short-circuit, so the after-import services run even if
                    // configuring reported false.
                    allResults &= AfterImport(arguments);
                    results[0] = allResults;
                }
                else
                {
                    results[0] = false;
                }
            }

            return results;
        }

        #endregion Service implementation

        private bool CanImport(object[] arguments)
        {
            bool result = true;

            foreach (IDeviceBrick device in systemDevice.SubDevices.Values)
            {
                // Each sub-device is checked. Because &= evaluates every call, a single refusal
                // makes the whole check false without skipping the rest.
                result &= CanImportDevice(device, arguments);
            }

            return result;
        }

        private bool CanImportDevice(IDeviceBrick deviceBrick, object[] arguments)
        {
            bool result = true;

            object[] resultVal = null;

            foreach (IDeviceBrick child in deviceBrick.SubDevices.Values)
            {
                result &= CanImportDevice(child, arguments);
            }

            // A device lacking DeviceCanImportService allows import. With the service, only a
            // one-element boolean reply can allow it, and anything else refuses.
            if (result && deviceBrick.SynchronousServiceExists(DEVICE_CAN_IMPORT_SERVICE_ID))
            {
                result = false;
                resultVal = deviceBrick.ExecuteSynchronousDeviceService(DEVICE_CAN_IMPORT_SERVICE_ID, arguments);
                if (resultVal != null && resultVal.Length == 1)
                {
                    result = (bool)resultVal[0];
                }
            }

            return result;
        }

        private bool AfterImport(object[] arguments)
        {
            bool result = true;
            foreach (IDeviceBrick device in systemDevice.SubDevices.Values)
            {
                result &= AfterImportDevice(device, arguments);
            }
            return result;
        }

        private bool AfterImportDevice(IDeviceBrick deviceBrick, object[] arguments)
        {
            bool result = true;

            object[] resultVal = null;

            foreach (IDeviceBrick child in deviceBrick.SubDevices.Values)
            {
                result &= AfterImportDevice(child, arguments);
            }

            if (result && deviceBrick.SynchronousServiceExists(DEVICE_AFTER_IMPORT_SERVICE_ID))
            {
                // The device's DeviceAfterImportService reply replaces the result, and a null or
                // wrong-length reply counts as failure.
                result = false;
                resultVal = deviceBrick.ExecuteSynchronousDeviceService(DEVICE_AFTER_IMPORT_SERVICE_ID, arguments);
                if (resultVal != null && resultVal.Length == 1)
                {
                    result = (bool)resultVal[0];
                }
            }

            return result;
        }
    }
}
