// Stand-in for System.ServiceProcess.ServiceController (Windows' Service Control Manager), built off Windows only.
// A service of this machine is a process of that name; no other machine can be reached.
namespace System.ServiceProcess
{
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// The states of a service that the stand-in reports, numbered as Windows numbers them.
    /// </summary>
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    /// <summary>
    /// A named service on this machine: Running while a process of that name runs.
    /// </summary>
    public class ServiceController
    {
        private readonly string _name;
        private readonly string _machineName;

        /// <summary>
        /// A service on this machine.
        /// </summary>
        public ServiceController(string name) : this(name, ".")
        {
        }

        /// <summary>
        /// A service on the named machine; only this machine can be reached.
        /// </summary>
        public ServiceController(string name, string machineName)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Service name is empty.", nameof(name));
            }
            _name = name;
            _machineName = machineName;
        }

        /// <summary>
        /// Running while a process of the service's name runs on this machine, else Stopped; read at each call.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (!new[] { ".", "localhost", Environment.MachineName }.Contains(_machineName, StringComparer.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException(string.Format("Cannot open Service Control Manager on computer '{0}'.", _machineName));
                }
                // System.ServiceProcess instead asks the Service Control Manager and caches the
                // status until Refresh.
                return Process.GetProcessesByName(_name).Length > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }
    }
}
