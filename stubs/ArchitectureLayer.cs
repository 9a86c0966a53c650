// Stand-in for the host framework's architecture layer (ArchitectureLayer.*): the element and service
// base types, the default-service attribute and the services manager. Not the real framework.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DD.SysDev.Architecture;
using Kernel.Library.Architecture;

namespace ArchitectureLayer.Architecture
{
    /// <summary>
    /// An element of the host: it knows the kernel it belongs to.
    /// </summary>
    public interface IArchitectureElement
    {
        KernelBrick Kernel { get; }
    }
}

namespace ArchitectureLayer.Architecture.Attributes
{
    /// <summary>
    /// Marks a service class as the default implementation of its service id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultServiceAttribute : Attribute
    {
        public DefaultServiceAttribute(bool isDefault)
        {
            IsDefault = isDefault;
        }

        public bool IsDefault { get; private set; }
    }
}

namespace ArchitectureLayer.Services
{
    using ArchitectureLayer.Architecture;

    /// <summary>
    /// Something that owns services: a device.
    /// </summary>
    public interface IServiceOwner
    {
    }

    public enum ErrorLevel
    {
        Warning,
        Error,
        WARNING = Warning
    }

    public interface IServicesManager
    {
        object[] ExecuteInternalService(string serviceId, params object[] arguments);
        object[] ExecuteInternalService(string serviceId, IServiceOwner owner, params object[] arguments);
        bool SynchronousServiceRegistered(string serviceId);
        void NotifyError(ErrorLevel level, string text);
        void NotifyEvent(string eventName, string xml);
    }

    /// <summary>
    /// A service of the host, called by its id.
    /// </summary>
    public abstract class Service
    {
        protected KernelBrick kernel;

        protected Service(string serviceId, IArchitectureElement owner)
        {
            Id = serviceId;
            Owner = owner;
            kernel = owner != null ? owner.Kernel : null;
        }

        public string Id { get; private set; }

        public IArchitectureElement Owner { get; private set; }

        public abstract object[] Execute(params object[] arguments);
    }

    /// <summary>
    /// A service run on the caller's thread: BeforeExecute, DoExecute, EndExecute.
    /// </summary>
    public abstract class SynchronousService : Service
    {
        protected SynchronousService(string serviceId, IArchitectureElement owner)
            : base(serviceId, owner)
        {
        }

        public virtual bool BeforeExecute()
        {
            return true;
        }

        public virtual void EndExecute()
        {
        }

        protected abstract object[] DoExecute(params object[] arguments);

        public override object[] Execute(params object[] arguments)
        {
            if (!BeforeExecute())
            {
                return null;
            }
            try
            {
                return DoExecute(arguments);
            }
            finally
            {
                EndExecute();
            }
        }
    }

    /// <summary>
    /// A service whose OnRun runs on a worker thread; AfterRun gives the result.
    /// </summary>
    public abstract class AsynchronousService : Service
    {
        protected AsynchronousService(string serviceId, IArchitectureElement owner)
            : base(serviceId, owner)
        {
        }

        public virtual bool BeforeRun(params object[] arguments)
        {
            return true;
        }

        protected abstract void OnRun(params object[] arguments);

        public abstract object[] AfterRun(bool interupted, params object[] arguments);

        public override object[] Execute(params object[] arguments)
        {
            bool interrupted = true;
            if (BeforeRun(arguments))
            {
                Exception failure = null;
                Thread worker = new Thread(() =>
                {
                    try { OnRun(arguments); }
                    catch (Exception e) { failure = e; }
                });
                worker.Start();
                worker.Join();
                interrupted = failure != null;
                if (failure != null && kernel != null)
                {
                    kernel.ServicesManager.NotifyError(ErrorLevel.Error, Id + ": " + failure.Message);
                }
            }
            return AfterRun(interrupted, arguments);
        }
    }

    /// <summary>
    /// Runs services by id, records and prints errors and events.
    /// </summary>
    public class ServicesManager : IServicesManager
    {
        private readonly Dictionary<string, Service> services = new Dictionary<string, Service>();
        private readonly TextWriter output;

        public ServicesManager(TextWriter output)
        {
            this.output = output;
            Errors = new List<string>();
            Events = new List<string>();
        }

        public List<string> Errors { get; private set; }

        public List<string> Events { get; private set; }

        public void Register(Service service)
        {
            services[service.Id] = service;
        }

        public object[] ExecuteInternalService(string serviceId, params object[] arguments)
        {
            Service service;
            return services.TryGetValue(serviceId, out service) ? service.Execute(arguments) : null;
        }

        public object[] ExecuteInternalService(string serviceId, IServiceOwner owner, params object[] arguments)
        {
            IDeviceBrick device = owner as IDeviceBrick;
            return device != null ? device.ExecuteSynchronousDeviceService(serviceId, arguments) : ExecuteInternalService(serviceId, arguments);
        }

        public bool SynchronousServiceRegistered(string serviceId)
        {
            return services.ContainsKey(serviceId);
        }

        public void NotifyError(ErrorLevel level, string text)
        {
            Errors.Add(text);
            output.WriteLine("[{0}] {1}", level, text);
        }

        public void NotifyEvent(string eventName, string xml)
        {
            Events.Add(eventName);
            output.WriteLine("[event {0}] {1}", eventName, xml);
        }
    }
}

namespace Kernel.Library.Architecture
{
    using ArchitectureLayer.Services;

    /// <summary>
    /// The host kernel: its domain, its registered elements and its services manager.
    /// </summary>
    public class KernelBrick
    {
        public KernelBrick(string domainId, IServicesManager servicesManager)
        {
            DomainId = domainId;
            ServicesManager = servicesManager;
            ElementsProvider = new ElementsProvider();
        }

        public string DomainId { get; private set; }

        public ElementsProvider ElementsProvider { get; private set; }

        public IServicesManager ServicesManager { get; private set; }
    }

    /// <summary>
    /// Elements of the host by path; an unknown path gives null.
    /// </summary>
    public class ElementsProvider
    {
        private readonly Dictionary<string, object> elements = new Dictionary<string, object>();

        public void Register(string path, object element)
        {
            elements[path] = element;
        }

        public object GetElement(string path)
        {
            object element;
            return path != null && elements.TryGetValue(path, out element) ? element : null;
        }

        public T GetElement<T>(string path) where T : class
        {
            return GetElement(path) as T;
        }
    }
}
