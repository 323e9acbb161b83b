/*
 * Holds what the status display shows and reports each change as one text line. Every change takes
 * the same lock and raises Changed while still holding it, so handlers run on the caller's thread
 * and lines from different threads do not interleave. Devices are keyed by hardware address. The
 * DeviceInformation overloads add a device or refresh its details. The StatusCollection overload
 * merges results only into devices already held. Report formats a device into one line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces;
using Lorrator.StatusLibrary.DataEntities;

namespace Lorrator.LPAStatus.ViewModel
{
    /// <summary>
    /// What the status window shows: the service and its state, the message service and client
    /// states, and each device with its results. Every change is told to Changed as one line.
    /// </summary>
    public class StatusViewModel : IConnectionListener
    {
        /// <summary>
        /// Guards every property and Devices, and Changed is also raised under it.
        /// </summary>
        private readonly object sync = new object();

        /// <summary>
        /// Gets one formatted line per change; the console start attaches Console.WriteLine.
        /// </summary>
        public event Action<string> Changed;

        public string ServiceName { get; private set; }

        public ServerConnectionState ServiceState { get; private set; }

        public bool MessageServiceConnected { get; private set; }

        public MessageServiceStatus.MessageConnectionState MessageServiceState { get; private set; }

        public MessageClientStatus.MessageConnectionState MessageClientState { get; private set; }

        /// <summary>
        /// Keyed by hardware address.
        /// </summary>
        public Dictionary<string, DeviceInformation> Devices { get; } = new Dictionary<string, DeviceInformation>();

        /// <summary>
        /// This method and the next two are the IConnectionListener calls made by the comms
        /// threads.
        /// </summary>
        public void DiscoveredServiceName(string server)
        {
            lock (sync)
            {
                ServiceName = server;
                Changed?.Invoke(string.Format("Service: {0}", server));
            }
        }

        public void ConnectedToService(ServerConnectionState state)
        {
            lock (sync)
            {
                ServiceState = state;
                Changed?.Invoke(string.Format("Service state: {0}", state));
            }
        }

        public void ConnectedToMessageService(bool connected)
        {
            lock (sync)
            {
                MessageServiceConnected = connected;
                Changed?.Invoke(string.Format("Message service connected: {0}", connected));
            }
        }

        /// <summary>
        /// Keeps only the State of the status, and the rest is not stored.
        /// </summary>
        internal void UpdateMessageServiceStatus(MessageServiceStatus status)
        {
            lock (sync)
            {
                MessageServiceState = status.State;
                Changed?.Invoke(string.Format("Message service: {0}", status.State));
            }
        }

        internal void UpdateMessageClientStatus(MessageClientStatus status)
        {
            lock (sync)
            {
                MessageClientState = status.State;
                Changed?.Invoke(string.Format("Message client: {0}", status.State));
            }
        }

        internal void AddDevice(DeviceInformation device)
        {
            lock (sync)
            {
                // A device arrives with at least an empty result list, so the StatusCollection
                // merge can always call AddRange.
                device.PreviousResults = device.PreviousResults ?? new List<StatusResult>();
                // An existing entry with the same address is replaced whole, results included.
                Devices[device.FullInfo.HardwareAddress] = device;
                Report("added", device);
            }
        }

        /// <summary>
        /// Takes the device's latest details and disconnect time; its results stay.
        /// </summary>
        internal void UpdateDevice(DeviceInformation device)
        {
            lock (sync)
            {
                if (!Devices.TryGetValue(device.FullInfo.HardwareAddress, out DeviceInformation shown))
                {
                    // An unknown address is added as it stands; the lock is re-entrant, so
                    // AddDevice's nested lock does not block.
                    AddDevice(device);
                    return;
                }
                // Only FullInfo and DisconnectedTime are copied, so shown keeps its own
                // PreviousResults.
                shown.FullInfo = device.FullInfo;
                shown.DisconnectedTime = device.DisconnectedTime;
                Report("updated", shown);
            }
        }

        /// <summary>
        /// The results join the device's results, the oldest dropped past MaxResults, and the
        /// newest gives the device its latest counts, RH and temperature.
        /// </summary>
        internal void UpdateDevice(StatusCollection statusCollection)
        {
            lock (sync)
            {
                // A null or empty collection, or one for an address not held, changes nothing and
                // raises no Changed.
                if (statusCollection.Results == null || statusCollection.Results.Count == 0 ||
                    !Devices.TryGetValue(statusCollection.HardwareAddress, out DeviceInformation shown))
                {
                    return;
                }

                shown.PreviousResults.AddRange(statusCollection.Results);
                // Ordered by TestDateTime so the oldest come first and the newest last.
                shown.PreviousResults.Sort((a, b) => a.TestDateTime.CompareTo(b.TestDateTime));
                if (shown.PreviousResults.Count > StatusCollection.MaxResults)
                {
                    // With N results held after the merge, the first N − MaxResults are removed,
                    // which leaves exactly MaxResults of the newest.
                    shown.PreviousResults.RemoveRange(0, shown.PreviousResults.Count - StatusCollection.MaxResults);
                }

                // There is at least one result, since an empty collection returned early.
                StatusResult latest = shown.PreviousResults.Last();
                shown.FullInfo.LastResultTime = latest.TestDateTime;
                // Counts always take the newest result's value.
                shown.FullInfo.Counts = latest.Count;
                // A null reading keeps the previous value, so a result with no RH leaves the last
                // known RH shown.
                shown.FullInfo.RH = latest.RH ?? shown.FullInfo.RH;
                shown.FullInfo.Temperature = latest.Temperature ?? shown.FullInfo.Temperature;
                Report("updated", shown);
            }
        }

        private void Report(string change, DeviceInformation device)
        {
            FullDeviceInfo info = device.FullInfo;
            // Counts are joined with "/", so {12, 5, 1} gives "12/5/1", and null gives "-".
            Changed?.Invoke(string.Format("Device {0}: {1} ID {2} last result {3:yyyy-MM-dd HH:mm:ss} counts {4} RH {5} temperature {6} {7}% complete disconnected {8:yyyy-MM-dd HH:mm:ss}",
                change, info.HardwareAddress, info.ID, info.LastResultTime,
                info.Counts == null ? "-" : string.Join("/", info.Counts),
                info.RH, info.Temperature, info.PercentageComplete, device.DisconnectedTime));
        }
    }
}
