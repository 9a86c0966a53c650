/*
 * Answers the drive device's compatibility data as one hex string, two bytes per word with the
 * high byte first: the text GetDataToExport exports and LoaderSetTopology decodes.
 */
using ArchitectureLayer.Services;
using ATV32DriveV1DeviceServices.Common;
using DD.SysDev.Architecture;
using DD.SysDev.System;

namespace ATV32SystemServices.Loader
{
    /// <summary>
    /// Service de SynchronousService du produit
    /// </summary>
    public class GetCompatibilityData : SynchronousService
    {
        /// <summary>
        /// Device in the system
        /// </summary>
        private readonly IDeviceBrick systemDevice;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="serviceOwner">service owner</param>
        public GetCompatibilityData(IArchitectureElement serviceOwner)
            : base("GetCompatibilityData", serviceOwner)
        {
            this.systemDevice = serviceOwner as IDeviceBrick;
        }

        /// <summary>
        /// Service execution
        /// </summary>
        /// <param name="arguments">Service arguments</param>
        /// <returns>{ compatibility data as hex text }, empty text without a drive device</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            CheckForTransfertCompability compatibility = new CheckForTransfertCompability((DeviceBrick)systemDevice, 1, "GetCompatibilityData");
            foreach (IDeviceBrick device in systemDevice.SubDevices.Values)
            {
                compatibility.deviceToUpload = (DeviceBrick)device; // the drive device
                break;
            }

            ushort[] words = compatibility.GetDeviceCompatibilityDatas();
            if (words == null)
            {
                return new object[] { string.Empty };
            }
            byte[] data = new byte[words.Length * 2];
            for (int i = 0; i < words.Length; i++)
            {
                data[i * 2] = (byte)(words[i] >> 8);
                data[(i * 2) + 1] = (byte)words[i];
            }
            return new object[] { HexaTool.ByteArrayToHexaString(data) };
        }
    }
}
