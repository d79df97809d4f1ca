namespace Endpoint
{
    using System;
    using System.ServiceProcess;

    public class WindowsServiceEndpoint : IEndpoint
    {
        #region Implementation of IEndpoint

        /// <summary>
        /// A name to identify the this endpoint, for use in logs.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Description of result of last GetStatus() attempt.
        /// </summary>
        public string StatusDescription { get; protected set; }

        /// <summary>
        /// Name of the Windows Service to check the status of.
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// Machine the service resides on.  It's optional, though, defauling to localhost if not set.
        /// </summary>
        public string MachineName { get; set; }

        public Status GetStatus()
        {
            ServiceController controller;
            try
            {
                // Without a MachineName the local machine is used; an invalid service or machine
                // name throws here.
                controller = string.IsNullOrEmpty(MachineName) ? new ServiceController(ServiceName) : new ServiceController(ServiceName, MachineName);
            }
            catch (Exception e)
            {
                StatusDescription = e.Message;
                return Status.Unreachable;
            }

            try
            {
                // Reading Status contacts the service; a missing service or an unreachable machine
                // throws, and that is reported as Error, not Unreachable.
                ServiceControllerStatus status = controller.Status;
                if (status == ServiceControllerStatus.Running)
                {
                    StatusDescription = "Running";
                    return Status.Up;
                }

                // Service is not up, but let's return a specific status code in our message.
                StatusDescription = controller.Status.ToString();
                // Stopped, paused and pending states all count as Error, and the exact state goes
                // into the description.
                return Status.Error;
            }
            catch (Exception e)
            {
                StatusDescription = e.Message;
                return Status.Error;
            }
        }

        #endregion
    }
}
