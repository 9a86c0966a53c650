/*
 * Base for asynchronous transfer services owned by the system device. Each run reads the
 * Drive_IsStandardMode attribute and sets up the drive device, then a derived OnRun performs the
 * transfer and AfterRun returns its outcome. State is shared through protected fields: BeforeRun
 * fills isStandardModeAttr and driveDevice, derived code sets tranferSuceeded, and AfterRun
 * reports it. A derived BeforeRun override must call this one first, so the attribute and the
 * drive device are in place before it reads them.
 */
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace ATV32SystemServices.Upload
{
    /// <summary>
    /// Service d'upload/download du produit
    /// </summary>
    public abstract partial class TransfertProduct : AsynchronousService
    {
        #region Private data

        /// <summary>
        /// drive device service id
        /// </summary>
        private readonly string driveDeviceServiceId = string.Empty;

        private delegate object[] ExecuteSynchronousDeviceServiceDelegate(string serviceId, params object[] arguments);

        /// <summary>
        /// Execute Synchronous Device Service delegate
        /// </summary>
        private ExecuteSynchronousDeviceServiceDelegate executeSynchronousDeviceServiceDelegate;

        #endregion Private data

        #region protected data

        /// <summary>
        /// Drive device
        /// </summary>
        protected IDeviceBrick driveDevice;

        /// <summary>
        /// system device
        /// </summary>
        protected SystemDeviceBrick systemDevice;

        /// <summary>
        /// Transfer success
        /// </summary>
        protected bool tranferSuceeded = false;

        /// <summary>
        /// Drive_ATTR#IsStandardMode attribute
        /// </summary>
        protected IAttribute isStandardModeAttr;

        #endregion protected data

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceId">serviceId</param>
        /// <param name="serviceOwner">service owner</param>
        /// <param name="driveServiceId">drive service id</param>
        protected TransfertProduct(string serviceId, SystemDeviceBrick serviceOwner, string driveServiceId)
            : base(serviceId, serviceOwner)
        {
            // The owner is kept typed as SystemDeviceBrick so that BeforeRun can reach its
            // parameter manager.
            systemDevice = serviceOwner;
            driveDeviceServiceId = driveServiceId;
        }

        #endregion Constructor

        #region Service implementation

        /// <summary>
        /// Actions to do at the beginning of the service execution [This method is called asynchronously]
        /// </summary>
        /// <param name="arguments">Service arguments</param>
        /// <returns>Service result</returns>
        public override bool BeforeRun(params object[] arguments)
        {
            // Walks Topology, System_Current, Drive_Current and Drive_Identification down to the
            // live mode attribute. When the result is null, derived code keeps its earlier choice,
            // the full transfer at first.
            isStandardModeAttr = systemDevice.ParametersManager.GetModel("Topology").GetConfiguration("System_Current").GetSubConfiguration("Drive_Current").GetParameter("Drive_Identification").GetAttribute("Drive_IsStandardMode");
            SetDriveDevice();
            // Success depends only on whether a drive device is set after SetDriveDevice. The
            // attribute lookup above does not affect it.
            return driveDevice != null;
        }

        /// <summary>
        /// Actions to do at the end of the service execution
        /// </summary>
        /// <param name="interupted">Service interrupted status</param>
        /// <param name="arguments">Service arguments</param>
        /// <returns>Service result</returns>
        public override object[] AfterRun(bool interupted, params object[] arguments)
        {
            // The interrupted flag is not consulted. The single-element result is whatever
            // tranferSuceeded holds, which is false unless a derived OnRun set it.
            return new object[] { tranferSuceeded };
        }

        /// <summary>
        /// Service execution
        /// </summary>
        /// <param name="arguments">Service arguments</param>
        protected override void OnRun(params object[] arguments)
        {
        }

        #endregion Service implementation
    }
}
