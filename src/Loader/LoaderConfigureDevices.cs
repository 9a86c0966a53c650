/*
 * Writes the configuration files of an imported DeviceStructure into the DeviceParameters model of
 * the first sub-device. Consistency handling is switched off through the ATV32 parameters manager
 * port for the whole write and switched back on afterwards. Each file is converted back to bytes
 * and stored under V1 or V2, whichever already exists for that name. ImportLoaderDataProduct calls
 * this service after the topology has been applied.
 */
using System.Collections.Generic;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using DD.SysDev.System;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using ATV32ParametersManager;

namespace ATV32SystemServices.Loader
{
    /// <summary>
    /// Service de SynchronousService du produit
    /// </summary>
    public class LoaderConfigureDevices : SynchronousService
    {
        #region Constants

        private const string _ConfigModelId = "DeviceParameters";

        private const string _ConfigFile1Version = "V1";
        private const string _ConfigFile2Version = "V2";

        #endregion Constants

        /// <summary>
        /// Device in the system
        /// </summary>
        private readonly IDeviceBrick systemDevice;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="serviceOwner">service owner</param>
        public LoaderConfigureDevices(IArchitectureElement serviceOwner)
			: base("LoaderConfigureDevices", serviceOwner)
		{
			this.systemDevice = serviceOwner as IDeviceBrick;
		}

		/// <summary>
		/// Service execution
		/// </summary>
		/// <param name="arguments">Service arguments</param>
		/// <returns>Service result</returns>
		protected override object[] DoExecute(params object[] arguments)
		{
            IDeviceBrick device = null;
            foreach (IDeviceBrick dev in systemDevice.SubDevices.Values)
            {
                device = dev; // only one device to import
                break;
            }

            // The first argument must be the DeviceStructure read on import. Its files go into the
            // chosen sub-device whatever DeviceID or Slot the structure carries.
            DeviceStructure imDevice = (DeviceStructure)arguments[0];
            IModel deviceModel = device.ParametersManager.GetModel(_ConfigModelId);
            IATV32ParametersManagerPort deviceParameterManager = device.ParametersManager as IATV32ParametersManagerPort;
            // Consistency stays disabled across every SetFileContent call and is enabled again
            // only after the last file is written.
            deviceParameterManager.DisableConsistency();

            foreach (LoaderConfigWrapper config in imDevice.Configuration)
            {
                foreach (KeyValuePair<string, string> configFile in config.ConfigFiles)
                {
                    string version = string.Empty;
                    // Write config files
                    if (deviceModel.FileExists(configFile.Key, _ConfigFile1Version)) { version = _ConfigFile1Version; }
                    else if (deviceModel.FileExists(configFile.Key, _ConfigFile2Version)) { version = _ConfigFile2Version; }

                    if (!string.IsNullOrEmpty(version))
                    {
                        // HexaTool turns the text value back into bytes, mirroring the conversion
                        // GetDataToExport applies.
                        deviceModel.SetFileContent(configFile.Key, version, HexaTool.HexaStringToByteArray(configFile.Value));
                    } // else the file doesn't not exist
                }
            }

            deviceParameterManager.EnableConsistency();

            // The reply is always a single true, which ImportLoaderDataProduct ANDs with its
            // after-import checks.
            return new object[] { true };
        }
    }
}
