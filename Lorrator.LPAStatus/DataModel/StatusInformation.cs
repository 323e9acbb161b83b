/*
 * Pairs a device's information with the time of its last percentage update, which stays null until
 * set.
 */
using System;
using Lorrator.LPAStatus.ViewModel;
using Lorrator.StatusLibrary.DataEntities;

namespace Lorrator.LPAStatus.DataModel
{
    class StatusInformation
    {
        public DeviceInformation DeviceInfo { get; set; }

        public DateTime? PercentageUpdateTime { get; set; } = null;
    }
}
