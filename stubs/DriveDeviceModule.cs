// Stand-in for the drive device module's transfer services: UploadDevice and UploadBasicDevice read
// the RAM parameters of the drive model from the drive, DownloadDevice and DownloadBasicDevice write
// them; the basic ones only the parameters marked Standard. Not the real module.
using System.Linq;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations;

namespace HostStandIn
{
    public class DriveTransfer : SynchronousService
    {
        private const string RamPath = "MDL#DeviceParameters|CFG#RAM";
        private readonly DeviceBrick drive;
        private readonly bool upload;
        private readonly bool basic;

        public DriveTransfer(string serviceId, DeviceBrick drive, bool upload, bool basic)
            : base(serviceId, drive)
        {
            this.drive = drive;
            this.upload = upload;
            this.basic = basic;
        }

        /// <summary>{ every parameter transferred }; false when the drive does not connect.</summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            object[] connection = drive.ProtocolsManager.Connect();
            if (!(bool)connection[0])
            {
                return new object[] { false };
            }
            bool transferred = true;
            try
            {
                Element ram = (Element)drive.ParametersManager.GetElement(RamPath);
                foreach (Element parameter in ram.Children.Where(p => p.Kind == "PRM" && (!basic || IsStandard(p))))
                {
                    uint register = (ushort)parameter.GetAttribute("Address").AsObject();
                    if (upload)
                    {
                        object[] read = drive.ProtocolsManager.ExecuteCommunicationService("IocReadObject", register, (byte)1, (byte)2, (byte)1, (byte)0, Id);
                        transferred &= (bool)read[0] && parameter.GetAttribute("Value").ChangeFrom(this, (((byte[])read[1])[0] << 8) | ((byte[])read[1])[1]);
                    }
                    else
                    {
                        ushort value = (ushort)parameter.GetAttribute("Value").AsObject();
                        object[] written = drive.ProtocolsManager.ExecuteCommunicationService("IocWriteObject", register, (byte)1, new[] { (byte)(value >> 8), (byte)value }, (byte)1, (byte)0, Id);
                        transferred &= (bool)written[0];
                    }
                }
            }
            finally
            {
                drive.ProtocolsManager.Disconnect();
            }
            return new object[] { transferred };
        }

        private static bool IsStandard(Element parameter)
        {
            return parameter.GetAttribute("Standard").AsBoolean();
        }
    }
}
