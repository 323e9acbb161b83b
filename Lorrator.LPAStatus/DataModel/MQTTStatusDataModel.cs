/*
 * Owns the MQTT communications thread, built from the loaded client configuration when
 * DataModelLocator runs in MQTT mode.
 */
using Lorrator.LPAStatus.MQTTCommsProcessor;

namespace Lorrator.LPAStatus.DataModel
{
    public class MQTTStatusDataModel
    {
        public MQTTCommsThread MQTTCommsThread { get; private set; }

        internal MQTTStatusDataModel(MQTTStatusClientConfiguration configuration)
        {
            MQTTCommsThread = new MQTTCommsThread(configuration);
        }
    }
}
