using System;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace ATV32DriveV1DeviceServices.Common
{
    /// <summary>
    /// Compatibility data of a transfer: the words the connected drive holds, read over the
    /// protocol, and the words of the drive device's module, read from its model.
    /// </summary>
    public class CheckForTransfertCompability
    {
        /// <summary>
        /// First drive register of the compatibility data.
        /// </summary>
        private const uint COMPATIBILITY_ADDRESS = 0xC80;
        private const string READ_OBJECT_SERVICE_ID = "IocReadObject";
        private const byte PORT_ID = 0;

        /// <summary>
        /// Compatibility word i of the module is the attribute W{i}.
        /// </summary>
        private const string DEVICE_COMPATIBILITY_PATH = "MDL#DeviceParameters|CFG#Transfert|PRM#CompatibilityData|ATB#W";

        /// <summary>
        /// Number of compatibility words, one per compatibility attribute of the topology.
        /// </summary>
        public readonly int COMPATIBILITYCOUNT = 20;

        /// <summary>
        /// Device whose module gives GetDeviceCompatibilityDatas.
        /// </summary>
        public DeviceBrick deviceToUpload;

        private readonly DeviceBrick deviceBrick;
        private readonly byte address;
        private readonly string actionId;

        public CheckForTransfertCompability(DeviceBrick deviceBrick, byte address, string actionId)
        {
            this.deviceBrick = deviceBrick;
            this.address = address;
            this.actionId = actionId;
        }

        /// <summary>
        /// Reads the compatibility words from the drive.
        /// </summary>
        /// <returns>The words, or null when the read fails</returns>
        public ushort[] GetDriveCompatibilityDatas()
        {
            object[] response = deviceBrick.ProtocolsManager.ExecuteCommunicationService(READ_OBJECT_SERVICE_ID,
                COMPATIBILITY_ADDRESS, address, (byte)(COMPATIBILITYCOUNT * 2), (byte)COMPATIBILITYCOUNT, PORT_ID, actionId);
            byte[] data = (response != null && response.Length == 2 && (bool)response[0]) ? response[1] as byte[] : null;
            if (data == null || data.Length != COMPATIBILITYCOUNT * 2)
            {
                return null;
            }
            ushort[] words = new ushort[COMPATIBILITYCOUNT];
            for (int i = 0; i < COMPATIBILITYCOUNT; i++)
            {
                // Drive format puts the high byte first.
                words[i] = (ushort)((data[i * 2] << 8) | data[(i * 2) + 1]);
            }
            return words;
        }

        /// <summary>
        /// Gets the compatibility words of deviceToUpload's module.
        /// </summary>
        /// <returns>The words, or null without a device or when a word is missing from its model</returns>
        public ushort[] GetDeviceCompatibilityDatas()
        {
            if (deviceToUpload == null)
            {
                return null;
            }
            ushort[] words = new ushort[COMPATIBILITYCOUNT];
            for (int i = 0; i < COMPATIBILITYCOUNT; i++)
            {
                IAttribute word = deviceToUpload.ParametersManager.GetAttribute(DEVICE_COMPATIBILITY_PATH + i);
                if (word == null)
                {
                    return null;
                }
                words[i] = Convert.ToUInt16(word.AsObject());
            }
            return words;
        }
    }
}
