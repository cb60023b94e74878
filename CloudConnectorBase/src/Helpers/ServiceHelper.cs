/*
 * Starts and stops Windows services by name through ServiceController. StartService throws when no
 * service has that name, while CheckStopService looks the name up among installed services first
 * and does nothing when it is absent or already stopped.
 */
using System.Linq;
using System.ServiceProcess;

namespace CloudConnectorBase.Helpers
{
    public static class ServiceHelper
    {
        public static void StartService(string name)
        {
            using (var service = new ServiceController(name))
            {
                service.Start();
            }
        }

        /// <summary>
        /// Stops the service when it is installed and not stopped already.
        /// </summary>
        public static void CheckStopService(string name)
        {
            var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == name);
            if (service != null && service.Status != ServiceControllerStatus.Stopped)
            {
                service.Stop();
            }
        }
    }
}
