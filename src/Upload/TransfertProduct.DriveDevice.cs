using DD.SysDev.Architecture;

namespace ATV32SystemServices.Upload
{
    public abstract partial class TransfertProduct
    {
        /// <summary>
        /// Sets driveDevice to the system device's drive device, its first sub-device; null when
        /// there is none.
        /// </summary>
        private void SetDriveDevice()
        {
            driveDevice = null;
            foreach (IDeviceBrick device in systemDevice.SubDevices.Values)
            {
                driveDevice = device;
                break;
            }
        }
    }
}
