/*
 * Tracks devices by hardware address and keeps the status view model in step with them. A device's
 * first sighting adds it to the view, and later sightings update it. Connection moves from
 * Disconnected to Discovered to Connected. Entering Connected clears the device map. Disconnected
 * zeroes each known device's completion percentage, stamps one disconnect time on every device,
 * and pushes them to the view. For each MQTT result the controller calls Update with a
 * DeviceInformation first and then with a StatusCollection, so the second call finds the device
 * already registered.
 */
using System;
using System.Collections.Generic;
using Lorrator.LPAStatus.StatusCommsProcessor;
using Lorrator.StatusLibrary.DataEntities;

namespace Lorrator.LPAStatus.DataModel
{
    public class ServiceStatusDataModel
    {
        #region Variables

        /// <summary>
        /// Keyed by FullInfo.HardwareAddress and holds the first DeviceInformation stored for each
        /// address. The map is replaced, not cleared, on entering Connected.
        /// </summary>
        private Dictionary<string, DeviceInformation> allDevices = new Dictionary<string, DeviceInformation>();

        internal enum ConnectionState
        {
            Disconnected,
            Discovered,
            Connected
        }

        static TimeSpan percentageDelta = new TimeSpan(0, 0, 1);

        #endregion Variables

        #region Properties

        public StatusCommsThread StatusCommsThread { get; private set; }

        internal ConnectionState Connection { get; private set; } = ConnectionState.Disconnected;

        #endregion Properties

        /// <summary>
        /// DataModelLocator passes true only when no MQTT configuration was loaded. Otherwise
        /// StatusCommsThread stays null.
        /// </summary>
        internal ServiceStatusDataModel(bool startThread)
        {
            if (startThread)
            {
                StatusCommsThread = new StatusCommsThread();
            }
        }

        internal void Discovered()
        {
            // Only advances from Disconnected, so a later discovery never pulls a Connected model
            // back to Discovered.
            if (Connection == ConnectionState.Disconnected)
            {
                Connection = ConnectionState.Discovered;
            }
        }

        internal void Connected()
        {
            if (Connection != ConnectionState.Connected)
            {
                Connection = ConnectionState.Connected;
                // A fresh map on each transition into Connected forgets devices from the previous
                // connection. They are re-added through AddDevice on their next sighting. Repeated
                // calls while already Connected keep the map.
                allDevices = new Dictionary<string, DeviceInformation>();
            }
        }

        internal void Disconnected()
        {
            // Set unconditionally, so calling this while already Disconnected still re-stamps and
            // re-pushes every device.
            Connection = ConnectionState.Disconnected;

            var viewmodel = RetrieveViewModel.GetStatusViewModel();
            if (viewmodel != null)
            {
                // One timestamp is taken so all devices share the same disconnect time.
                DateTime time = DateTime.UtcNow;
                foreach (var dev in allDevices)
                {
                    var device = dev.Value;
                    device.FullInfo.PercentageComplete = 0.0;
                    device.DisconnectedTime = time;
                    viewmodel.UpdateDevice(device);
                }
            }
        }

        /// <summary>
        /// Returns null for a null info or a null FullInfo, as for an unknown address.
        /// </summary>
        private DeviceInformation Find(DeviceInformation deviceInfo)
        {
            if (deviceInfo == null || deviceInfo.FullInfo == null)
            {
                return null;
            }
            return Find(deviceInfo.FullInfo.HardwareAddress);
        }

        private DeviceInformation Find(string hardwareAddress)
        {
            // A null or empty address never matches, so such input is treated as unknown.
            if (string.IsNullOrEmpty(hardwareAddress))
            {
                return null;
            }

            DeviceInformation info = null;
            allDevices.TryGetValue(hardwareAddress, out info);
            return info;
        }

        /// <summary>
        /// Returns true only when the address was new. Example: the first status for address A is
        /// stored and sent to AddDevice, returning true. A second status for A goes only to
        /// UpdateDevice and returns false, and the map keeps the first object.
        /// </summary>
        internal bool Update(DeviceInformation status)
        {
            bool addedNew = false;

            if (Find(status) == null)
            {
                allDevices[status.FullInfo.HardwareAddress] = status;

                var viewmodel = RetrieveViewModel.GetStatusViewModel();
                viewmodel?.AddDevice(status);
                addedNew = true;
            }
            else
            {
                var viewmodel = RetrieveViewModel.GetStatusViewModel();
                viewmodel?.UpdateDevice(status);
            }

            return addedNew;
        }

        /// <summary>
        /// Known addresses update the view directly. An unknown, non-empty address first gets a
        /// minimal DeviceInformation with identifier as its ID. That device is registered through
        /// Update(DeviceInformation) before the collection is pushed. A null or empty address is
        /// dropped without effect.
        /// </summary>
        internal void Update(StatusCollection statusCollection, string identifier = null)
        {
            var deviceInfo = Find(statusCollection.HardwareAddress);

            if (deviceInfo != null)
            {
                var viewmodel = RetrieveViewModel.GetStatusViewModel();
                viewmodel?.UpdateDevice(statusCollection);
            }
            else
            {
                if (!string.IsNullOrEmpty(statusCollection.HardwareAddress))
                {
                    deviceInfo = new DeviceInformation()
                    {
                        FullInfo = new FullDeviceInfo()
                        {
                            ID = identifier,
                            HardwareAddress = statusCollection.HardwareAddress,
                            Address = statusCollection.Address
                        },
                        PreviousResults = new List<StatusResult>()
                    };
                    // Find has just returned null for this address, so Update adds the new device
                    // before the collection is sent to the view.
                    if (Update(deviceInfo))
                    {
                        var viewmodel = RetrieveViewModel.GetStatusViewModel();
                        viewmodel?.UpdateDevice(statusCollection);
                    }
                }
            }
        }
    }
}
