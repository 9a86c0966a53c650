// Stand-in for the host program's start: makes the kernel, the system device with its parameters
// managers (models from the plug-in's Models folder), the drive device when a project exists, links
// the simulated drive, and registers every service class of the plug-in on the system device under
// its service id. Not the real host.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ArchitectureLayer.Services;
using DD.FM.Architecture;
using DD.SysDev.Architecture;
using Kernel.Library.Architecture;
using ParametersManager.Architecture;

namespace HostStandIn
{
    public class Host
    {
        public const string DomainId = "ATV32";

        public KernelBrick Kernel { get; private set; }

        public ServicesManager ServicesManager { get; private set; }

        public FunctionsManagerBrick FunctionManager { get; private set; }

        public SystemDeviceBrick SystemDevice { get; private set; }

        /// <summary>The drive device; null when no project exists.</summary>
        public DeviceBrick DriveDevice { get; private set; }

        public SimulatedDrive Drive { get; private set; }

        /// <summary>
        /// Builds the host around the plug-in. With no project the topology is not created and the
        /// system device has no drive device.
        /// </summary>
        public static Host Build(Assembly plugIn, string driveFile, bool projectExists, TextReader input, TextWriter output)
        {
            Host host = new Host();
            host.ServicesManager = new ServicesManager(output);
            host.Kernel = new KernelBrick(DomainId, host.ServicesManager);
            host.Drive = SimulatedDrive.Load(driveFile);
            host.FunctionManager = new FunctionsManagerBrick(plugIn, input, output) { Kernel = host.Kernel };
            string models = Path.Combine(Path.GetDirectoryName(plugIn.Location), "Models");

            ParametersManagerBrick topology = new ParametersManagerBrick { Kernel = host.Kernel };
            topology.Load(Path.Combine(models, "Topology.xml"));
            ParametersManagerBrick extraData = new ParametersManagerBrick { Kernel = host.Kernel };
            extraData.Load(Path.Combine(models, "Environment.xml"));
            extraData.Load(Path.Combine(models, "ExtraDataPM.xml"));

            host.SystemDevice = new SystemDeviceBrick
            {
                Kernel = host.Kernel,
                ParametersManager = topology,
                extraDataParametersManager = extraData,
                protocolsManager = host.Drive,
                functionManager = host.FunctionManager,
                IsTopologyInitialized = true,
                TopologyCreated = projectExists
            };
            host.Kernel.ElementsProvider.Register(DomainId + "#SystemDeviceModule#SystemDeviceModule.DD.SystemDevice", host.SystemDevice);
            host.Kernel.ElementsProvider.Register(DomainId + "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel", extraData);
            host.Kernel.ElementsProvider.Register(DomainId + "#FunctionModule#FunctionModule.DD.UserFunctions", host.FunctionManager);

            if (projectExists)
            {
                // The drive device's parameters manager is the plug-in's own class when it has one.
                Type managerType = plugIn.GetTypes().FirstOrDefault(t => !t.IsAbstract && typeof(ParametersManagerBrick).IsAssignableFrom(t)) ?? typeof(ParametersManagerBrick);
                ParametersManagerBrick driveParameters = (ParametersManagerBrick)Activator.CreateInstance(managerType);
                driveParameters.Kernel = host.Kernel;
                driveParameters.Load(Path.Combine(models, "DeviceParameters.xml"));
                host.Kernel.ElementsProvider.Register(DomainId + "#DEV#Drive#DeviceModule.CD.ParameterModel", driveParameters);
                host.DriveDevice = new DeviceBrick
                {
                    Kernel = host.Kernel,
                    ParametersManager = driveParameters,
                    protocolsManager = host.Drive,
                    functionManager = host.FunctionManager
                };
                host.DriveDevice.RegisterService(new DriveTransfer("UploadDevice", host.DriveDevice, true, false));
                host.DriveDevice.RegisterService(new DriveTransfer("UploadBasicDevice", host.DriveDevice, true, true));
                host.DriveDevice.RegisterService(new DriveTransfer("DownloadDevice", host.DriveDevice, false, false));
                host.DriveDevice.RegisterService(new DriveTransfer("DownloadBasicDevice", host.DriveDevice, false, true));
                host.SystemDevice.SubDevices.Add("Drive", host.DriveDevice);
            }

            foreach (Type serviceType in plugIn.GetTypes().Where(t => !t.IsAbstract && typeof(Service).IsAssignableFrom(t)))
            {
                ConstructorInfo constructor = serviceType.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 1
                    && c.GetParameters()[0].ParameterType.IsAssignableFrom(typeof(SystemDeviceBrick)));
                if (constructor != null)
                {
                    host.SystemDevice.RegisterService((Service)constructor.Invoke(new object[] { host.SystemDevice }));
                }
            }
            return host;
        }
    }
}
