// Stand-in for the host framework's device layer (DD.SysDev.Architecture): the device bricks that
// own services, parameters managers and the protocols manager. Not the real framework.
using System.Collections.Generic;
using ArchitectureLayer.Services;
using DD.FM.Architecture;
using DD.ProtMgr.Architecture;
using Kernel.Library.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations;

namespace DD.SysDev.Architecture
{
    /// <summary>
    /// The architecture element as the device layer names it.
    /// </summary>
    public interface IArchitectureElement : ArchitectureLayer.Architecture.IArchitectureElement
    {
    }

    public interface IDeviceBrick : IArchitectureElement, IServiceOwner
    {
        Dictionary<string, IDeviceBrick> SubDevices { get; }
        ParametersManagerBrick ParametersManager { get; }
        ParametersManagerBrick ExtraDataParametersManager { get; }
        object[] ExecuteSynchronousDeviceService(string serviceId, params object[] arguments);
        bool SynchronousServiceExists(string serviceId);
        bool InitSynchronousDeviceService(string serviceId, params object[] arguments);
    }

    /// <summary>
    /// A device: its services by id, its sub-devices, its parameters and its link to the drive.
    /// </summary>
    public class DeviceBrick : IDeviceBrick
    {
        public IProtocolsManagerPort protocolsManager;
        public FunctionsManagerBrick functionManager;
        private readonly Dictionary<string, Service> services = new Dictionary<string, Service>();

        public DeviceBrick()
        {
            SubDevices = new Dictionary<string, IDeviceBrick>();
        }

        public KernelBrick Kernel { get; set; }

        public Dictionary<string, IDeviceBrick> SubDevices { get; private set; }

        public ParametersManagerBrick ParametersManager { get; set; }

        public virtual ParametersManagerBrick ExtraDataParametersManager
        {
            get { return null; }
        }

        public IProtocolsManagerPort ProtocolsManager
        {
            get { return protocolsManager; }
        }

        public IProtocolsManagerPort ProtocolManager
        {
            get { return protocolsManager; }
        }

        public void RegisterService(Service service)
        {
            services[service.Id] = service;
        }

        public object[] ExecuteSynchronousDeviceService(string serviceId, params object[] arguments)
        {
            Service service;
            return services.TryGetValue(serviceId, out service) ? service.Execute(arguments) : null;
        }

        public bool SynchronousServiceExists(string serviceId)
        {
            return serviceId != null && services.ContainsKey(serviceId);
        }

        public bool InitSynchronousDeviceService(string serviceId, params object[] arguments)
        {
            return SynchronousServiceExists(serviceId);
        }
    }

    /// <summary>
    /// The system device: owner of the topology (Topology model) and of the extra data.
    /// </summary>
    public class SystemDeviceBrick : DeviceBrick
    {
        public ParametersManagerBrick extraDataParametersManager;

        public override ParametersManagerBrick ExtraDataParametersManager
        {
            get { return extraDataParametersManager; }
        }

        /// <summary>A project exists: the topology was applied once.</summary>
        public bool TopologyCreated { get; set; }

        public bool IsTopologyInitialized { get; set; }

        /// <summary>The temporary topology is open for changes.</summary>
        public bool EditingTopology { get; private set; }

        public bool IsPS3FDT()
        {
            return true;
        }

        public void PrepareForEditTopology(bool fromImport)
        {
            EditingTopology = true;
        }

        /// <summary>
        /// The System_Temp values become System_Current's.
        /// </summary>
        public void ApplyTopology(bool fromImport)
        {
            Element temp = (Element)ParametersManager.GetElement("MDL#Topology|CFG#System_Temp");
            Element current = (Element)ParametersManager.GetElement("MDL#Topology|CFG#System_Current");
            temp.CopyValuesTo(current, "_Temp", "_Current");
            EditingTopology = false;
            TopologyCreated = true;
        }
    }
}
