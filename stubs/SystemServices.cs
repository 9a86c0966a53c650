// Stand-in for the host framework's system-device service bases (DD.SysDev.System and
// DD.SysDev.Communication): loader file export and import, topology refresh, module selection,
// topology print table, input services and the hex tool. Not the real framework.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using ArchitectureLayer.Services;
using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Parameters;

namespace DD.SysDev.System
{
    /// <summary>
    /// Bytes to upper-case hex text and back.
    /// </summary>
    public static class HexaTool
    {
        public static string ByteArrayToHexaString(byte[] data)
        {
            return data == null ? string.Empty : BitConverter.ToString(data).Replace("-", string.Empty);
        }

        public static byte[] HexaStringToByteArray(string text)
        {
            text = text ?? string.Empty;
            byte[] data = new byte[text.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = byte.Parse(text.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return data;
        }
    }

    /// <summary>
    /// One device of a loader file.
    /// </summary>
    public class DeviceStructure
    {
        public DeviceStructure()
        {
            Configuration = new List<LoaderConfigWrapper>();
        }

        public string DeviceID { get; set; }

        public string Slot { get; set; }

        public string CompatibilityData { get; set; }

        public List<LoaderConfigWrapper> Configuration { get; private set; }
    }

    /// <summary>
    /// One configuration of a loader file: file name to hex content.
    /// </summary>
    public class LoaderConfigWrapper
    {
        public LoaderConfigWrapper()
        {
            ConfigFiles = new Dictionary<string, string>();
        }

        public string ConfigName { get; set; }

        public Dictionary<string, string> ConfigFiles { get; private set; }
    }

    /// <summary>
    /// A service whose arguments and result go through decode and encode steps.
    /// </summary>
    public abstract class InputService : SynchronousService
    {
        protected InputService(string serviceId, DeviceBrick serviceOwner)
            : base(serviceId, serviceOwner)
        {
        }

        protected abstract object[] DecodeParameters(object[] parameters);

        protected abstract object[] ExecuteService(object[] parameters);

        protected abstract object[] EncodeResult(object[] parameters);

        protected override object[] DoExecute(params object[] arguments)
        {
            return EncodeResult(ExecuteService(DecodeParameters(arguments)));
        }
    }

    /// <summary>
    /// Refreshes the topology from the connected drive: { UpdateTopologyData(arguments) }.
    /// </summary>
    public abstract class UpdateTopologyFromPhysical : SynchronousService
    {
        protected readonly IDeviceBrick systemDevice;
        protected readonly ParametersManagerBrick parametersManager;
        protected readonly IProtocolsManagerPort protocolsManager;

        protected UpdateTopologyFromPhysical(string serviceId, IDeviceBrick serviceOwner)
            : base(serviceId, serviceOwner)
        {
            systemDevice = serviceOwner;
            parametersManager = serviceOwner.ParametersManager;
            protocolsManager = ((DeviceBrick)serviceOwner).ProtocolsManager;
        }

        /// <summary>The project's topology exists, so the current topology is refreshed.</summary>
        protected bool IsTopologyMatch
        {
            get
            {
                SystemDeviceBrick system = systemDevice as SystemDeviceBrick;
                return system != null && system.TopologyCreated;
            }
        }

        public abstract bool UpdateTopologyData(object[] updateTopoArguments);

        protected override object[] DoExecute(params object[] arguments)
        {
            return new object[] { UpdateTopologyData(arguments) };
        }
    }

    public class TopologyParameter
    {
        public TopologyParameter(string attributePath, List<string> values)
        {
            AttributePath = attributePath;
            Values = values;
        }

        public string AttributePath { get; private set; }

        public List<string> Values { get; private set; }
    }

    public class TopologyConfiguration
    {
        public TopologyConfiguration(IEnumerable<TopologyParameter> parameters)
        {
            Parameters = parameters.ToList();
        }

        public List<TopologyParameter> Parameters { get; private set; }
    }

    /// <summary>
    /// A module and the attribute its name is written to when the configuration fits.
    /// </summary>
    public class TopologyModule
    {
        public TopologyModule(string moduleName, string targetPath, TopologyConfiguration configuration)
        {
            ModuleName = moduleName;
            TargetPath = targetPath;
            Configuration = configuration;
        }

        public string ModuleName { get; private set; }

        public string TargetPath { get; private set; }

        public TopologyConfiguration Configuration { get; private set; }
    }

    /// <summary>
    /// For each target attribute, writes the first registered module whose every parameter's value
    /// is in its list. The reply holds the module names written.
    /// </summary>
    public abstract class GetDevicesModulesToLoad : SynchronousService
    {
        protected readonly List<TopologyModule> topologyModulesList = new List<TopologyModule>();
        protected readonly IDeviceBrick systemDevice;

        protected GetDevicesModulesToLoad(IDeviceBrick serviceOwner)
            : base("GetDevicesModulesToLoad", serviceOwner)
        {
            systemDevice = serviceOwner;
        }

        protected abstract void RegisterTopologyData();

        protected override object[] DoExecute(params object[] arguments)
        {
            topologyModulesList.Clear();
            RegisterTopologyData();
            ParametersManagerBrick parameters = systemDevice.ParametersManager;
            List<object> written = new List<object>();
            HashSet<string> targetsDone = new HashSet<string>();
            foreach (TopologyModule module in topologyModulesList)
            {
                if (targetsDone.Contains(module.TargetPath)
                    || !module.Configuration.Parameters.All(p => parameters.GetAttribute(p.AttributePath) != null && p.Values.Contains(parameters.GetAttribute(p.AttributePath).AsString())))
                {
                    continue;
                }
                if (parameters.GetAttribute(module.TargetPath) != null && parameters.GetAttribute(module.TargetPath).ChangeFromString(this, module.ModuleName))
                {
                    targetsDone.Add(module.TargetPath);
                    written.Add(module.ModuleName);
                }
            }
            return written.ToArray();
        }
    }

    /// <summary>
    /// The table to print: the two image paths (from the plug-in's folder), then one row per
    /// attribute of the current drive identification.
    /// </summary>
    public abstract class GetTopologyTableToPrint : SynchronousService
    {
        private const string IdentificationPath = "MDL#Topology|CFG#System_Current|CFG#Drive_Current|PRM#Drive_Identification";

        protected GetTopologyTableToPrint(IDeviceBrick serviceOwner)
            : base("PrintTopology", serviceOwner)
        {
        }

        protected abstract string BrandImagePath { get; }

        protected abstract string DriveImagePath { get; }

        protected override object[] DoExecute(params object[] arguments)
        {
            string folder = Path.GetDirectoryName(GetType().Assembly.Location);
            List<string[]> rows = new List<string[]>
            {
                new[] { "BrandImage", Path.Combine(folder, BrandImagePath.Replace('\\', Path.DirectorySeparatorChar)) },
                new[] { "DriveImage", Path.Combine(folder, DriveImagePath.Replace('\\', Path.DirectorySeparatorChar)) }
            };
            IParameter identification = (IParameter)((IDeviceBrick)Owner).ParametersManager.GetElement(IdentificationPath);
            rows.AddRange(identification.GetAttributes().Values.Select(a => new[] { a.Id, a.AsString() }));
            return new object[] { rows.ToArray() };
        }
    }
}

namespace DD.SysDev.Communication
{
    using DD.SysDev.System;

    public enum CompatibilityTestResult
    {
        COMPAT_OK,
        COMPAT_DEV_TYPE_ID_DIFF
    }

    /// <summary>
    /// Loader file text: the protocol id from LoaderGetProtocolID and the devices from GetDataToExport.
    /// </summary>
    public static class LoaderFile
    {
        public const string Version = "1.0";

        public static string Write(string protocolId, IEnumerable<DeviceStructure> devices)
        {
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("LoaderFile");
                writer.WriteAttributeString("Version", Version);
                writer.WriteElementString("ProtocolID", protocolId);
                foreach (DeviceStructure device in devices)
                {
                    writer.WriteStartElement("Device");
                    writer.WriteAttributeString("DeviceID", device.DeviceID);
                    writer.WriteAttributeString("Slot", device.Slot);
                    writer.WriteAttributeString("CompatibilityData", device.CompatibilityData);
                    foreach (LoaderConfigWrapper configuration in device.Configuration)
                    {
                        writer.WriteStartElement("Configuration");
                        writer.WriteAttributeString("Name", configuration.ConfigName);
                        foreach (KeyValuePair<string, string> file in configuration.ConfigFiles)
                        {
                            writer.WriteStartElement("File");
                            writer.WriteAttributeString("Name", file.Key);
                            writer.WriteString(file.Value);
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            return text.ToString();
        }
    }

    /// <summary>
    /// Exports the system device's loader data: { true, loader file text }.
    /// </summary>
    public class ExportLoaderData : SynchronousService
    {
        public ExportLoaderData(ArchitectureLayer.Architecture.IArchitectureElement serviceOwner)
            : base("ExportLoaderData", serviceOwner)
        {
        }

        protected override object[] DoExecute(params object[] arguments)
        {
            IDeviceBrick system = (IDeviceBrick)Owner;
            object[] protocol = system.ExecuteSynchronousDeviceService("LoaderGetProtocolID");
            object[] devices = system.ExecuteSynchronousDeviceService("GetDataToExport");
            if (protocol == null || devices == null)
            {
                return new object[] { false, string.Empty };
            }
            return new object[] { true, LoaderFile.Write((string)protocol[0], devices.Cast<DeviceStructure>()) };
        }
    }

    /// <summary>
    /// Steps of a loader file import, for the product's import service.
    /// </summary>
    public abstract class ImportLoaderData : SynchronousService
    {
        protected ImportLoaderData(SystemDeviceBrick serviceOwner)
            : base("ImportLoaderData", serviceOwner)
        {
        }

        protected string GetLoaderConfigFileVersion(XmlReader reader)
        {
            return reader.ReadToFollowing("LoaderFile") ? reader.GetAttribute("Version") : null;
        }

        /// <summary>The first device of the file; null for a file of another version or without device.</summary>
        protected DeviceStructure GetConfigDataFromLoaderFile(XmlReader reader, string version)
        {
            if (version != LoaderFile.Version || !reader.ReadToFollowing("Device"))
            {
                return null;
            }
            DeviceStructure device = new DeviceStructure
            {
                DeviceID = reader.GetAttribute("DeviceID"),
                Slot = reader.GetAttribute("Slot"),
                CompatibilityData = reader.GetAttribute("CompatibilityData")
            };
            using (XmlReader content = reader.ReadSubtree())
            {
                LoaderConfigWrapper configuration = null;
                content.Read();
                while (!content.EOF)
                {
                    if (content.NodeType == XmlNodeType.Element && content.Name == "File" && configuration != null)
                    {
                        string name = content.GetAttribute("Name");
                        configuration.ConfigFiles.Add(name, content.ReadElementContentAsString());
                        continue;
                    }
                    if (content.NodeType == XmlNodeType.Element && content.Name == "Configuration")
                    {
                        configuration = new LoaderConfigWrapper { ConfigName = content.GetAttribute("Name") };
                        device.Configuration.Add(configuration);
                    }
                    content.Read();
                }
            }
            return device;
        }

        /// <summary>COMPAT_DEV_TYPE_ID_DIFF when the file's device id is not the one GetDataToExport gives.</summary>
        protected CompatibilityTestResult CheckCompatibilityData(DeviceStructure importedDevice)
        {
            object[] own = ((IDeviceBrick)Owner).ExecuteSynchronousDeviceService("GetDataToExport");
            bool sameDevice = importedDevice != null && own != null && own.Length > 0 && ((DeviceStructure)own[0]).DeviceID == importedDevice.DeviceID;
            return sameDevice ? CompatibilityTestResult.COMPAT_OK : CompatibilityTestResult.COMPAT_DEV_TYPE_ID_DIFF;
        }

        /// <summary>Runs LoaderSetTopology with the imported device.</summary>
        protected bool SetTopologyPM(DeviceStructure importedDevice)
        {
            object[] result = ((IDeviceBrick)Owner).ExecuteSynchronousDeviceService("LoaderSetTopology", importedDevice);
            return result != null && result.Length > 0 && (bool)result[0];
        }
    }
}
