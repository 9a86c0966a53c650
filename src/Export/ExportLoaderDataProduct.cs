/*
 * Wraps the inherited loader export with per-device checks. First, every sub-device of the system
 * device is asked through DeviceCanExportService whether export may proceed. Then the base export
 * runs, and DeviceAfterExportService is run on every sub-device with its outcome ANDed into the
 * export result. When any check refuses, the base export never runs and the reply is false with an
 * empty string.
 */
using ArchitectureLayer.Architecture.Attributes;
using DD.SysDev.Architecture;
using DD.SysDev.Communication;
using DD.SysDev.System;

namespace ATV32SystemServices.Export
{
    /// <summary>
    /// Service de Export des donnees du loader du produit
    /// </summary>
    [DefaultService(true)]
    public class ExportLoaderDataProduct : ExportLoaderData
    {
        #region Constant data

        /// <summary>
        /// DeviceCanExportService service id
        /// </summary>
        private const string DEVICE_CAN_EXPORT_SERVICE_ID = "DeviceCanExportService";

        /// <summary>
        /// DeviceAfterExportService service id
        /// </summary>
        private const string DEVICE_AFTER_EXPORT_SERVICE_ID = "DeviceAfterExportService";

        #endregion Constant data

        /// <summary>
        /// System device
        /// </summary>
        private readonly SystemDeviceBrick systemDevice;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceOwner">Service owner</param>
        public ExportLoaderDataProduct(IArchitectureElement serviceOwner)
            : base(serviceOwner)
        {
            systemDevice = serviceOwner as SystemDeviceBrick;
        }

        #region Service implementation

        protected override object[] DoExecute(params object[] arguments)
        {
            // Default reply used when export is refused: false plus an empty string. Only slot 0
            // is rewritten below.
            object[] results = new object[] { false, string.Empty };

            if (CanExport(arguments))
            {
                results = base.DoExecute(arguments);

                bool allResults = (bool)results[0];
                // The bool &= operator does not short-circuit, so the after-export services run
                // even when the base export reported failure.
                allResults &= AfterExport(arguments);
                results[0] = allResults;
            }

            return results;
        }

        #endregion Service implementation

        private bool CanExport(object[] arguments)
        {
            bool result = true;
            // Every sub-device is queried, even after a refusal, because &= evaluates each call.
            // One false makes the whole result false.
            foreach (IDeviceBrick device in systemDevice.SubDevices.Values)
            {
                result &= CanExportDevice(device, arguments);
            }
            return result;
        }

        private bool CanExportDevice(IDeviceBrick deviceBrick, object[] arguments)
        {
            bool result = true;

            object[] resultVal = null;

            foreach (IDeviceBrick child in deviceBrick.SubDevices.Values)
            {
                result &= CanExportDevice(child, arguments);
            }

            // A device without DeviceCanExportService counts as allowing export. With the service,
            // only a reply of exactly one boolean element can allow it; a null or longer reply
            // means refusal.
            if (result && deviceBrick.SynchronousServiceExists(DEVICE_CAN_EXPORT_SERVICE_ID))
            {
                result = false;
                resultVal = deviceBrick.ExecuteSynchronousDeviceService(DEVICE_CAN_EXPORT_SERVICE_ID, arguments);
                if (resultVal != null && resultVal.Length == 1)
                {
                    result = (bool)resultVal[0];
                }
            }

            return result;
        }
        private bool AfterExport(object[] arguments)
        {
            bool result = true;
            foreach (IDeviceBrick device in systemDevice.SubDevices.Values)
            {
                result &= AfterExportDevice(device, arguments);
            }
            return result;
        }

        private bool AfterExportDevice(IDeviceBrick deviceBrick, object[] arguments)
        {
            bool result = true;

            object[] resultVal = null;

            foreach (IDeviceBrick child in deviceBrick.SubDevices.Values)
            {
                result &= AfterExportDevice(child, arguments);
            }

            if (result && deviceBrick.SynchronousServiceExists(DEVICE_AFTER_EXPORT_SERVICE_ID))
            {
                // As in the export check, the device's own service replaces the result, and a null
                // or wrong-length reply counts as failure.
                result = false;
                resultVal = deviceBrick.ExecuteSynchronousDeviceService(DEVICE_AFTER_EXPORT_SERVICE_ID, arguments);
                if (resultVal != null && resultVal.Length == 1)
                {
                    result = (bool)resultVal[0];
                }
            }

            return result;
        }
    }
}
