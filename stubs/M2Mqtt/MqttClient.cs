// Stand-in for the M2Mqtt client (outside code, not served for this framework): the members the
// status program calls, handing on to the MQTTnet package.
using System;
using System.Buffers;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// In M2Mqtt these event arguments also carry the QoS level and the retain and duplicate flags;
    /// this stub carries only the topic and the payload.
    /// </summary>
    public class MqttMsgPublishEventArgs : EventArgs
    {
        public string Topic { get; }

        public byte[] Message { get; }

        public MqttMsgPublishEventArgs(string topic, byte[] message)
        {
            Topic = topic;
            Message = message;
        }
    }

    public static class MqttMsgBase
    {
        public const byte QOS_LEVEL_AT_MOST_ONCE = 0x00;
        public const byte QOS_LEVEL_AT_LEAST_ONCE = 0x01;
    }
}

namespace uPLibrary.Networking.M2Mqtt
{
    /// <summary>
    /// A client of one broker: Connect gives the broker's result code (0 accepted) or throws when
    /// the broker cannot be reached; ConnectionClosed is raised when a connection is lost.
    /// </summary>
    public class MqttClient
    {
        public delegate void MqttMsgPublishEventHandler(object sender, MqttMsgPublishEventArgs e);

        public delegate void ConnectionClosedEventHandler(object sender, EventArgs e);

        private readonly IMqttClient client = new MqttClientFactory().CreateMqttClient();
        private readonly string brokerHostName;
        private readonly int brokerPort;

        public event MqttMsgPublishEventHandler MqttMsgPublishReceived;

        public event ConnectionClosedEventHandler ConnectionClosed;

        public bool IsConnected => client.IsConnected;

        public MqttClient(string brokerHostName, int brokerPort)
        {
            this.brokerHostName = brokerHostName;
            this.brokerPort = brokerPort;
            client.ApplicationMessageReceivedAsync += e =>
            {
                MqttMsgPublishReceived?.Invoke(this, new MqttMsgPublishEventArgs(e.ApplicationMessage.Topic, e.ApplicationMessage.Payload.ToArray()));
                return Task.CompletedTask;
            };
            client.DisconnectedAsync += e =>
            {
                if (e.ClientWasConnected)
                {
                    ConnectionClosed?.Invoke(this, EventArgs.Empty);
                }
                return Task.CompletedTask;
            };
        }

        public byte Connect(string clientId, string username, string password)
        {
            var options = new MqttClientOptionsBuilder()
                .WithTcpServer(brokerHostName, brokerPort)
                .WithClientId(clientId)
                .WithCredentials(username, password)
                .Build();
            return (byte)client.ConnectAsync(options).GetAwaiter().GetResult().ResultCode;
        }

        /// <summary>
        /// M2Mqtt's Subscribe returns the message identifier of the subscribe it sends, but this
        /// stub returns nothing and only blocks until MQTTnet's SubscribeAsync completes.
        /// </summary>
        public void Subscribe(string[] topics, byte[] qosLevels)
        {
            var options = new MqttClientSubscribeOptionsBuilder();
            for (int i = 0; i < topics.Length; i++)
            {
                options.WithTopicFilter(topics[i], (MqttQualityOfServiceLevel)qosLevels[i]);
            }
            client.SubscribeAsync(options.Build()).GetAwaiter().GetResult();
        }

        public void Disconnect()
        {
            client.DisconnectAsync().GetAwaiter().GetResult();
        }
    }
}
