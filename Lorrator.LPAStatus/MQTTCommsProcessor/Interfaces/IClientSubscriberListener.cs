/*
 * Lets the controller ask the MQTT client to subscribe to a topic filter.
 */
namespace Lorrator.LPAStatus.MQTTCommsProcessor.Interfaces
{
    internal interface IClientSubscriberListener
    {
        void Subscribe(string topic);
    }
}
