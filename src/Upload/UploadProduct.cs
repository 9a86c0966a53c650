/*
 * Uploads the drive's settings by running one synchronous service on the drive device and
 * reporting its boolean reply. BeforeRun picks the service: UploadBasicDevice when
 * Drive_IsStandardMode reads YES, UploadDevice otherwise. OnRun then calls LaunchTransfer, and the
 * base AfterRun returns its outcome.
 */
using ArchitectureLayer.Architecture.Attributes;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace ATV32SystemServices.Upload
{
    /// <summary>
    /// Service d'upload du produit
    /// </summary>
    [DefaultService(true)]
    public class UploadProduct : TransfertProduct
    {
        #region Constant data

        /// <summary>
        /// UploadDevice service id
        /// </summary>
        private const string UPLOAD_DRIVE_SERVICE_ID = "UploadDevice";

        /// <summary>
        /// UploadBasicDevice service id
        /// </summary>
        private const string UPLOAD_BASIC_DRIVE_SERVICE_ID = "UploadBasicDevice";

        /// <summary>
        /// Id of the drive-side upload service chosen in BeforeRun. It stays UploadDevice when the
        /// mode attribute is not found.
        /// </summary>
        private string serviceId = UPLOAD_DRIVE_SERVICE_ID;

        #endregion Constant data

        #region Constant for App brick

        /// <summary>
        /// UploadSystem service id
        /// </summary>
        private const string UPLOAD_SYSTEM_SERVICE_ID = "UploadSystem";

        #endregion Constant for App brick

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public UploadProduct(SystemDeviceBrick serviceOwner)
            : base(UPLOAD_SYSTEM_SERVICE_ID, serviceOwner, UPLOAD_DRIVE_SERVICE_ID)
        {
        }

        #endregion Constructor

        #region Service implementation

        public override bool BeforeRun(params object[] arguments)
        {
            bool result = base.BeforeRun(arguments);

            if (isStandardModeAttr != null)
            {
                // The comparison ignores case, so "yes" or "Yes" also selects the basic upload.
                // Any other text, including an empty one, selects the full upload.
                if (isStandardModeAttr.AsString().Equals("YES", System.StringComparison.OrdinalIgnoreCase))
                {
                    serviceId = UPLOAD_BASIC_DRIVE_SERVICE_ID;
                    return result;
                }
                else
                {
                    serviceId = UPLOAD_DRIVE_SERVICE_ID;
                }
            }

            return result;
        }

        /// <summary>
        /// Service execution
        /// </summary>
        /// <param name="arguments">Service arguments</param>
        protected override void OnRun(params object[] arguments)
        {
            LaunchTransfer();

            // Call base class treatment
            base.OnRun(arguments);
        }

        #endregion Service implementation

        private void LaunchTransfer()
        {
            #region Upload Action

            //调用device开始upload。
            tranferSuceeded = false;
            // The && chain only initialises the service when it exists, and only executes it when
            // initialisation returned true. Either failure leaves tranferSuceeded false.
            if (driveDevice.SynchronousServiceExists(serviceId) && driveDevice.InitSynchronousDeviceService(serviceId, null))
            {
                object[] objs = driveDevice.ExecuteSynchronousDeviceService(serviceId, null);
                // A null or empty reply also leaves the result false. Otherwise the first element
                // must be a boolean, and it becomes the transfer outcome.
                if (objs != null && objs.Length > 0)
                {
                    tranferSuceeded = (bool)objs[0];
                }
            }

            #endregion Upload Action
        }
    }
}
