using System;
using Lorrator.Library.ViewModel;
using Lorrator.LPAStatus.DataModel;
using Lorrator.LPAStatus.ViewModel;

namespace Lorrator.LPAStatus
{
    /// <summary>
    /// Console start in place of the status window: it joins the real classes as the program's
    /// start-up does, writes each change the view model takes, and runs until its input ends.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Start(Console.WriteLine);
            while (Console.ReadLine() != null)
            {
            }
            Stop();
        }

        /// <summary>
        /// With MQTTStatusClientConfiguration.xml beside the program the MQTT thread starts;
        /// without it, discovery and the status comms thread, joined to each other.
        /// </summary>
        public static StatusViewModel Start(Action<string> output)
        {
            var locator = new StatusViewModelLocator();
            locator.StatusViewModel.Changed += output;
            ViewModelLocator.Instance = locator;

            DataModelLocator.CreateInstance();

            var statusCommsThread = DataModelLocator.ServiceStatusDataModel.StatusCommsThread;
            if (statusCommsThread != null)
            {
                var serviceDiscoveryThread = DataModelLocator.ServiceDiscoveryDataModel.ServiceDiscoveryThread;
                serviceDiscoveryThread.DiscoveryStartingListener = statusCommsThread;
                statusCommsThread.DiscoveryTalker = serviceDiscoveryThread;
                statusCommsThread.Start();
                serviceDiscoveryThread.Start();
            }
            else
            {
                DataModelLocator.MQTTStatusDataModel.MQTTCommsThread.Start();
            }
            return locator.StatusViewModel;
        }

        public static void Stop()
        {
            var statusCommsThread = DataModelLocator.ServiceStatusDataModel.StatusCommsThread;
            if (statusCommsThread != null)
            {
                DataModelLocator.ServiceDiscoveryDataModel.ServiceDiscoveryThread.Stop();
                statusCommsThread.Stop();
            }
            else
            {
                DataModelLocator.MQTTStatusDataModel.MQTTCommsThread.Stop();
            }
        }
    }
}
