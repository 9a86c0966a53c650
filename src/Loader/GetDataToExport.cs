/*
 * Builds the export record for a loader file from the first sub-device of the owning system
 * device. Each configuration file named in the FilesList parameter is looked up in the
 * DeviceParameters model under storage version V1, then V2. Its content is stored as text keyed by
 * file name. The system device's GetCompatibilityData service supplies the compatibility string.
 * The result is one DeviceStructure holding a single LoaderConfigWrapper, which
 * LoaderConfigureDevices later writes back file by file.
 */
using System.Collections.Generic;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using DD.SysDev.Communication;
using DD.SysDev.System;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;

namespace ATV32SystemServices.Loader
{
    /// <summary>
    /// Service de SynchronousService du produit
    /// </summary>
    public class GetDataToExport : SynchronousService
	{
		#region Constants

        /// <summary>
        /// Fixed device id and slot stamped on every exported DeviceStructure.
        /// </summary>
        private const string _IOCDeviceID = "030802";
        private const string _IOCDeviceSlot = "0";

        private const string _ConfigModelId = "DeviceParameters";
        private const string _ConfigSlotID = "0";
        private const string _ConfigFilesList = "MDL#DeviceParameters|CFG#Transfert|PRM#FilesList";
        private const string _ConfigFile1Version = "V1";
        private const string _ConfigFile2Version = "V2";

        private const string _GetCompatData = "GetCompatibilityData";
        
        #endregion

        /// <summary>
        /// Device in the system
        /// </summary>
        private readonly IDeviceBrick systemDevice;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="serviceOwner">service owner</param>
        public GetDataToExport(IArchitectureElement serviceOwner)
			: base("GetDataToExport", serviceOwner)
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
            foreach (IDeviceBrick dev in this.systemDevice.SubDevices.Values)
            {
                // The loop exits after its first pass, so only the first sub-device in the
                // collection's enumeration order is exported.
                device = dev; // only one device to Export
                break;
            }

            DeviceStructure deviceStructureExport = new DeviceStructure();
            LoaderConfigWrapper configFiles = new LoaderConfigWrapper();

            IModel configModel = device.ParametersManager.GetModel(_ConfigModelId);

            configFiles.ConfigName = _ConfigSlotID; // Config name is alwys the same for this device

            // Each attribute of the FilesList parameter holds one file name as its string value.
            // The dictionary keys themselves are not used.
            Dictionary<string, IExtendedAttribute> subFiles = ((IParameter)device.ParametersManager.GetElement(_ConfigFilesList)).GetAttributes();
            if (subFiles != null)
            {
                foreach (IAttribute subFile in subFiles.Values)
                {
                    string storageVersion = string.Empty;
                    // V1 is checked before V2, so a file present under both versions is exported
                    // from V1.
                    if (configModel.FileExists(subFile.AsString(), _ConfigFile1Version)) { storageVersion = _ConfigFile1Version; }
                    else if (configModel.FileExists(subFile.AsString(), _ConfigFile2Version)) { storageVersion = _ConfigFile2Version; }

                    if (!string.IsNullOrEmpty(storageVersion))
                    {
                        // HexaTool turns the bytes into a string so that the record can carry them
                        // as text. LoaderConfigureDevices reverses this with
                        // HexaStringToByteArray.
                        string dataToExport = HexaTool.ByteArrayToHexaString(configModel.GetFileContent(subFile.AsString(), storageVersion));
                        configFiles.ConfigFiles.Add(subFile.AsString(), dataToExport);
                    } // else the file doesn't not exist
                } // foreach (IAttribute subFile in subFiles.Values)
            } // if (subFiles != null) 

            // Add Drive compatibility Data
            deviceStructureExport.DeviceID = _IOCDeviceID;
            deviceStructureExport.Slot = _IOCDeviceSlot;
            // The first element of the service reply is taken as the compatibility string. On
            // import, LoaderSetTopology decodes it with HexaStringToByteArray into one 16-bit
            // value per compatibility attribute.
            deviceStructureExport.CompatibilityData = (string)this.systemDevice.ExecuteSynchronousDeviceService(_GetCompatData)[0];

            deviceStructureExport.Configuration.Add(configFiles);

            return new object[] { deviceStructureExport };
        }   
	}
}
