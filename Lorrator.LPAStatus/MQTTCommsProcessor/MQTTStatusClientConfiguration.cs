using Lorrator.Library.DataEntities;

namespace Lorrator.LPAStatus.MQTTCommsProcessor
{
    /// <summary>
    /// The contents of MQTTStatusClientConfiguration.xml: how to reach the broker.
    /// </summary>
    public class MQTTStatusClientConfiguration
    {
        public ConnectionInformation ConnectionInformation { get; set; }
    }
}
