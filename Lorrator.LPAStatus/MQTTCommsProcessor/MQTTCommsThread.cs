/*
 * Keeps one MQTT broker connection on its own message thread. Start registers a one-second timer
 * and a callback on receivedQueue, then starts the thread. ThreadStart runs on that thread: it
 * creates the MQTTCommsController singleton, wires the controller's listeners, and builds the
 * client, whose events only enqueue. Each timer tick retries the connection and then runs the
 * controller's timed work. Queued publishes go to the controller, and a queued close is reported
 * as Disconnected, so all controller calls happen on the message thread.
 */
using System;
using System.Diagnostics;
using Lorrator.LPAStatus.DataModel;
using Lorrator.LPAStatus.MQTTCommsProcessor.Controller;
using Lorrator.LPAStatus.MQTTCommsProcessor.Interfaces;
using TP.Library.Threading;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace Lorrator.LPAStatus.MQTTCommsProcessor
{
    /// <summary>
    /// Runs the broker connection on one message thread: it connects with the decrypted
    /// credentials, tries again each second while the broker is down, and hands connection events
    /// and published messages to MQTTCommsController.
    /// </summary>
    public class MQTTCommsThread : IClientSubscriberListener
    {
        const int ThreadQueueID = 0;
        const int TimerID = 1;
        /// <summary>
        /// Period passed to AddTimer, which sets the retry interval.
        /// </summary>
        const int Timeout = 1000;

        private readonly MQTTStatusClientConfiguration configuration;
        private MessageThread thread;
        /// <summary>
        /// Created in ThreadStart, so it is null until the message thread has started.
        /// </summary>
        private MqttClient client;

        // thread-safe queue of published messages, and of EventArgs for a lost connection
        private readonly ThreadQueue<EventArgs> receivedQueue = new ThreadQueue<EventArgs>();

        public MQTTCommsThread(MQTTStatusClientConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public void Start()
        {
            thread = new MessageThread("MQTT Status Interface");
            thread.StartDelegate = new MessageThread.StartStopDelegate(ThreadStart);
            thread.StopDelegate = new MessageThread.StartStopDelegate(ThreadStop);
            // The timer and the queue callback are registered before thread.Start, so both are
            // active from the first run.
            thread.AddTimer(Timeout, TimerID, new MessageThread.MessageThreadDelegate(ProcessTimer), 100);
            thread.AddEventCallback(receivedQueue.DataAvailableEvent, ThreadQueueID, new MessageThread.MessageThreadDelegate(ThreadProcessMessage), 100);
            thread.Start();
        }

        public void Stop()
        {
            thread.Stop();
        }

        private void ThreadStart()
        {
            // The singleton must exist before anything reads Instance, including the TryConnecting
            // call at the end of this method.
            MQTTCommsController.CreateInstance(configuration);
            MQTTCommsController.Instance.ConnectionListener = RetrieveViewModel.GetStatusViewModel();
            // Lets the controller call Subscribe back on this object.
            MQTTCommsController.Instance.ClientSubscriberListener = this;
            MQTTCommsController.Instance.Initialise();

            client = new MqttClient(configuration.ConnectionInformation.Broker, configuration.ConnectionInformation.Port);
            // The handlers only enqueue, so the controller's work runs later in
            // ThreadProcessMessage, not in the client's event.
            client.MqttMsgPublishReceived += (sender, e) => receivedQueue.Enqueue(e);
            // The close event's EventArgs is not a publish message, so ThreadProcessMessage reads
            // it as a lost connection.
            client.ConnectionClosed += (sender, e) => receivedQueue.Enqueue(e);

            // The first attempt happens at once rather than waiting for the first timer tick.
            TryConnecting();
        }

        private void ThreadStop()
        {
            // Disconnect is only called on a live connection.
            if (client.IsConnected)
            {
                client.Disconnect();
            }
        }

        private void ProcessTimer(int id)
        {
            // When the client is connected this returns at once, so a tick only reconnects after a
            // loss.
            TryConnecting();
            MQTTCommsController.Instance.ProcessTimer();
        }

        private void TryConnecting()
        {
            if (client.IsConnected)
            {
                return;
            }

            try
            {
                var information = configuration.ConnectionInformation;
                // Each attempt uses a new random client ID, and the returned byte is the broker's
                // CONNACK code.
                byte result = client.Connect(Guid.NewGuid().ToString(), information.UserName, information.Password);
                // In MQTT, code 0 means the connection was accepted, and any other code is a
                // refusal.
                if (result == 0)
                {
                    MQTTCommsController.Instance.Connected();
                    return;
                }
                Trace.WriteLine(string.Format("MQTT broker refused the connection: {0}", result));
            }
            catch (Exception e)
            {
                Trace.WriteLine("MQTT connect error: " + e.Message);
            }
            // A refusal and an exception both end here, so the controller hears Disconnected on
            // every failed attempt, once per tick while the broker is down.
            MQTTCommsController.Instance.Disconnected();
        }

        private void ThreadProcessMessage(int id)
        {
            EventArgs received = receivedQueue.Dequeue();
            // Drains the queue until Dequeue returns null, so several events behind one signal are
            // all handled.
            while (received != null)
            {
                if (received is MqttMsgPublishEventArgs message)
                {
                    MQTTCommsController.Instance.ProcessReceivedMessage(message);
                }
                else
                {
                    MQTTCommsController.Instance.Disconnected();
                }
                received = receivedQueue.Dequeue();
            }
        }

        void IClientSubscriberListener.Subscribe(string topic)
        {
            // Subscribes to one topic at QoS 1, at least once, so a message may arrive more than
            // once.
            client.Subscribe(new[] { topic }, new[] { MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE });
        }
    }
}
