using System;
using ArchitectureLayer.Architecture.Attributes;
using ATV32SystemServices.Upload;
using DD.SysDev.Architecture;

namespace ATV32SystemServices.Download
{
    /// <summary>
    /// Runs either the basic or the full drive download synchronously, depending on the
    /// standard-mode attribute.
    /// </summary>
    [DefaultServiceAttribute(true)]
    public class DownloadProduct : TransfertProduct
    {
        /// <summary>
        /// Drive download service identifier
        /// </summary>
        private const string DOWNLOAD_DRIVE_SERVICE_ID = "DownloadDevice";

        /// <summary>
        /// Drive basic download service identifier
        /// </summary>
        private const string DOWNLOAD_BASIC_DRIVE_SERVICE_ID = "DownloadBasicDevice";

        /// <summary>
        /// This is self ServiceId
        /// </summary>
        private const string DOWNLOAD_SYSTEM_SERVICE_ID = "DownloadSystem";

        /// <summary>
        /// Current requested service.
        /// </summary>
        private string serviceId = DOWNLOAD_DRIVE_SERVICE_ID;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceOwner">system device brick</param>        
        public DownloadProduct(SystemDeviceBrick serviceOwner) :
            base(DOWNLOAD_SYSTEM_SERVICE_ID, serviceOwner, DOWNLOAD_DRIVE_SERVICE_ID)
        { }

        /// <summary>
        /// Before run the thread all service are prepared
        /// </summary>
        /// <param name="arguments">the service parameters</param>
        ///<returns>false, if the operation cannot be performed.</returns>
        public override bool BeforeRun(params object[] arguments)
        {
            bool beforeRun = base.BeforeRun(arguments);
            // When the attribute is null, serviceId keeps its earlier value, which is the full
            // download on the first run.
            if (isStandardModeAttr != null)
            {
                // A case-insensitive "YES" selects the basic download; any other value selects the
                // full one.
                if (isStandardModeAttr.AsString().Equals("YES", StringComparison.OrdinalIgnoreCase))
                {
                    serviceId = DOWNLOAD_BASIC_DRIVE_SERVICE_ID;
                    // The base result is returned unchanged; the mode choice never stops the run.
                    return beforeRun;
                }

                serviceId = DOWNLOAD_DRIVE_SERVICE_ID;
            }

            return beforeRun;
        }

        /// <summary>
        /// Running the Drive download service.
        /// </summary>
        /// <param name="arguments">the service parameters</param>        
        protected override void OnRun(params object[] arguments)
        {

            // The transfer runs before base.OnRun, so tranferSuceeded is already set when the base
            // code runs.
            LaunchTransfer();

            base.OnRun(arguments);
        }

        /// <summary>
        /// Performing the data transfer.
        /// </summary>
        private void LaunchTransfer()
        {
            // Reset first, so a missing service or a failed init reports failure. Only a true
            // result[0] marks success.
            tranferSuceeded = false;
            if (driveDevice.SynchronousServiceExists(serviceId) && driveDevice.InitSynchronousDeviceService(serviceId, null))
            {
                object[] result = driveDevice.ExecuteSynchronousDeviceService(serviceId, null);

                if (result != null && result.Length != 0)
                {
                    tranferSuceeded = (bool)result[0];
                }
            }
        }
    }
}
