using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using TP.Library.Sockets;
using TP.Library.Sockets.Connectionless;
using TP.Library.Threading;
using TP.Library.Threading.Sockets;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Controller;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.Discovery.Protocols;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Messages;
using Lorrator.MODTCPLibrary.Interfaces.Messages;

namespace Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor
{
    /// <summary>
    /// Runs discovery on one message thread: timer ticks, socket events and queued actions all
    /// reach the controller from that thread.
    /// </summary>
    public class ServiceDiscoveryThread : ICommsTalker, IEventListener, IDiscoveryTalker
    {        
        /// <summary>
        /// Callback IDs passed to the message thread; each must be distinct.
        /// </summary>
        const int ThreadQueueID = 0;
        const int TimerID = 1;
        const int SocketQueueID = 2;

        /// <summary>
        /// Timer period in ms; also passed to the controller, which subtracts it from its own
        /// countdowns.
        /// </summary>
        const int Timeout = 50;

        private readonly ServiceDiscoveryConfiguration configuration;

        private MessageThread thread;
        private UdpServer udpServer;

        public IDiscoveryStartingListener DiscoveryStartingListener { get; set; }

        // thread-safe queue of socket messages
        private ThreadQueue<SocketMessage> socketQueue = null;

        // thread-safe queue of action messages
       private ThreadQueue<object> actionQueue = new ThreadQueue<object>();

        // timeout on connection attempts
        private TimePeriod connectionTimeout = new TimePeriod();

        public ServiceDiscoveryThread(ServiceDiscoveryConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// The socket queue must exist before its event callback is registered, and all callbacks
        /// before the thread starts.
        /// </summary>
        public void Start()
        {
            thread = new MessageThread("Service Discovery Interface");
            thread.StartDelegate = new MessageThread.StartStopDelegate(ThreadStart);
            thread.StopDelegate = new MessageThread.StartStopDelegate(ThreadStop);

            // setup timer
            thread.AddTimer(Timeout, TimerID, new MessageThread.MessageThreadDelegate(ProcessTimer), 100);

            // setup callback for thread queue
            thread.AddEventCallback(actionQueue.DataAvailableEvent, ThreadQueueID, new MessageThread.MessageThreadDelegate(ThreadProcessMessage), 100);

            // setup callback for socket queue
            socketQueue = new ThreadQueue<SocketMessage>("Device hardware Interface");
            thread.AddEventCallback(socketQueue.DataAvailableEvent, SocketQueueID, new MessageThread.MessageThreadDelegate(ThreadSocketMessage), 100);

            thread.Start();
        }

        public void Stop()
        {
            thread.Stop();          
        }

        /// <summary>
        /// Runs on the message thread, so the controller is created and wired before any timer or
        /// socket callback can reach it.
        /// </summary>
        private void ThreadStart()
        {
            // start the service discovery controller
            ServiceDiscoveryController.CreateInstance();
            ServiceDiscoveryController.Instance.EventListener = this;
            ServiceDiscoveryController.Instance.CommsTalker = this;

            if (DiscoveryStartingListener != null)
            {
                IConnectionListener connectionListener;
                // The listener supplies both the status talker and, through the out parameter, the
                // connection listener.
                ServiceDiscoveryController.Instance.StatusTalker = DiscoveryStartingListener.DiscoveryStarting(out connectionListener);
                ServiceDiscoveryController.Instance.ConnectionListener = connectionListener;
            }

            // allocate udp server
            udpServer = new UdpServer("Service Discovery Server");
            udpServer.DataProtocolHandler = new NetworkDiscoveryProtocolHandler();
            // Socket events go into the socket queue so they are handled on the message thread,
            // not the socket's own thread.
            udpServer.CallerIF = new ClientSocketAdapter(socketQueue);                       

            // initial connect
            TryConnecting();

            // initialise the service discovery controller
            ServiceDiscoveryController.Instance.Initialise(configuration);
        }

        /// <summary>
        /// Close errors are swallowed so the controller is still told to stop.
        /// </summary>
        private void ThreadStop()
        {
            if (udpServer != null)
            {
                // close udp server
                try
                {
                    if(udpServer.State == BaseSocket.ConnectionState.Connected)
                        udpServer.Close();
                }
                catch
                {
                    // absorb
                }

                // and release it
                udpServer = null;
            }

            // tell the service discovery controller we're stopping
            ServiceDiscoveryController.Instance.Stop();
        }

        /// <summary>
        /// Each tick first retries opening the socket, then advances the controller's countdowns by
        /// Timeout ms.
        /// </summary>
        private void ProcessTimer(int id)
        {
            // attempt to open UdpServer socket                
            TryConnecting();

            // tell the service discovery controller about the timer
            ServiceDiscoveryController.Instance.ProcessTimer(id, Timeout);
        }

        /// <summary>
        /// Opens only when disconnected and the back-off period has passed; a failed open waits 10
        /// s before the next attempt.
        /// </summary>
        private void TryConnecting()
        {
            if (connectionTimeout != null && udpServer != null && udpServer.State == BaseSocket.ConnectionState.Disconnected && connectionTimeout.HasElapsed)
            {
                // attempt to connect
                try
                {
                    udpServer.Open(configuration.ListenPort);
                }
                catch (Exception)
                {
                   // absorb failures to connect (this can occur during shutdown)

                    // and try again in a short while
                    connectionTimeout.InitialiseFromSeconds(10);
                }
            }
        }

        /// <summary>
        /// Drains every queued socket message in one callback, until Dequeue returns null.
        /// </summary>
        private void ThreadSocketMessage(int id)
        {
            // get the queued message
            SocketMessage socketMessage = socketQueue.Dequeue();
            while (socketMessage != null)
            {
                // is its a status message
                if (socketMessage is StatusSocketMessage)
                {
                    // cast it
                    StatusSocketMessage statusSocketMessage = socketMessage as StatusSocketMessage;

                    // update the state directly
                    try
                    {
                        // Socket state is updated before the switch so the state read afterwards
                        // reflects this event.
                        statusSocketMessage.UpdateSocketState();
                    }
                    catch (Exception)
                    {
                    }

                    string message = null;

                    switch (statusSocketMessage.Type)
                    {
                        case StatusSocketMessage.SocketStatusType.Connected:
                            message = "Connected";

                            // tell the service discovery controller about the status events for the socket
                            ServiceDiscoveryController.Instance.ProcessConnectionInfo(message);
                            break;  
                          
                        case StatusSocketMessage.SocketStatusType.AddressResolutionFailed:
                            message = "Address resolution failed : " + statusSocketMessage.Reason;

                            // tell the service discovery controller about the status events for the socket
                            ServiceDiscoveryController.Instance.ProcessConnectionWarning(message);
                            break;

                        case StatusSocketMessage.SocketStatusType.ConnectFailed:
                            message = "Connect failed : " + statusSocketMessage.Reason;

                            // tell the service discovery controller about the status events for the socket
                            ServiceDiscoveryController.Instance.ProcessConnectionWarning(message);
                            break;

                        case StatusSocketMessage.SocketStatusType.ReceiveFailed:
                            message = "Receive failed : " + statusSocketMessage.Reason;

                            // tell the service discovery controller about the status events for the socket
                            ServiceDiscoveryController.Instance.ProcessConnectionFailure(message);

                            // close it
                            udpServer.Close();

                            ServiceDiscoveryController.Instance.ProcessConnectionClosed();
                            break;

                        case StatusSocketMessage.SocketStatusType.SendFailed:
                            message = "Send failed : " + statusSocketMessage.Reason;

                            // tell the service discovery controller about the status events for the socket
                            ServiceDiscoveryController.Instance.ProcessConnectionFailure(message);

                            // close it
                            udpServer.Close();

                            ServiceDiscoveryController.Instance.ProcessConnectionClosed();
                            break;

                        case StatusSocketMessage.SocketStatusType.RemoteEndpointClosed:
                            message = "Remote end point closed";

                            // tell the service discovery controller about the status events for the socket
                            ServiceDiscoveryController.Instance.ProcessConnectionInfo(message);

                            // close it
                            udpServer.Close();

                            ServiceDiscoveryController.Instance.ProcessConnectionClosed();
                            break;                            
                    }

                    // A disconnected socket waits 5 s before reopening; Connected() starts a
                    // broadcast round.
                    BaseSocket.ConnectionState socketState = statusSocketMessage.Socket.State;
                    if (socketState == BaseSocket.ConnectionState.Disconnected)
                    {                       
                        // reconnect every few seconds
                        connectionTimeout.InitialiseFromSeconds(5);

                        // tell the service discovery controller about the state of the socket
                        ServiceDiscoveryController.Instance.Disconnected();
                    }
                    else if (socketState == BaseSocket.ConnectionState.Connected)
                    {
                        // tell the service discovery controller about the state of the socket
                        ServiceDiscoveryController.Instance.Connected();
                    }
                    else
                    {
                        // tell the service discovery controller about the state of the socket
                        ServiceDiscoveryController.Instance.Disconnected();
                    }
                }
                // otherwise is it data received message
                else if (socketMessage is DataReceivedSocketMessage)
                {
                    // cast it
                    DataReceivedSocketMessage dataReceivedSocketMessage = socketMessage as DataReceivedSocketMessage;

                    // provide it to the service discovery controller
                    ServiceDiscoveryController.Instance.ProcessReceived(dataReceivedSocketMessage.ReceivedData);
                }

                // get the next queued message
                socketMessage = socketQueue.Dequeue();
            }
        }

        /// <summary>
        /// Drains queued actions, such as lost-connection notices, on the message thread.
        /// </summary>
        private void ThreadProcessMessage(int id)
        {
            object message = actionQueue.Dequeue();
            while(message != null)
            {
                // process the action
                ServiceDiscoveryController.Instance.ProcessAction(message);

                // remove next event
                message = actionQueue.Dequeue();
            }
        }

        /// <summary>
        /// Each request uses its own UdpClient, closed in the send callback, or at once when the
        /// send cannot start; the payload carries ListenPort.
        /// </summary>
        void ICommsTalker.Send(ServiceDiscoveryRequestMessage message)
        {
            UdpClient udpClient = null;
            try
            {
                udpClient = new UdpClient() { EnableBroadcast = true };
                byte[] payload = NetworkDiscoveryProtocolHandler.RequestPacket(configuration.ListenPort);
                IPEndPoint endPoint = new IPEndPoint(message.Destination, message.Port);
                udpClient.BeginSend(payload, payload.Length, endPoint, new AsyncCallback(SendCompleteCallback), udpClient);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                udpClient?.Close();
            }
        }

        private void SendCompleteCallback(IAsyncResult ar)
        {
            UdpClient udpClient = (UdpClient)ar.AsyncState;
            try
            {
                udpClient.EndSend(ar);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }
            udpClient.Close();
        }

        void IEventListener.ProcessDebug(EventDebugMessage message)
        {
        }

        void IEventListener.ProcessInfo(EventInfoMessage message)
        {
        }

        void IEventListener.ProcessError(EventErrorMessage message)
        {
        }

        /// <summary>
        /// May be called from another thread, so the notice is queued rather than handled directly.
        /// </summary>
        void IDiscoveryTalker.LostCommsToService()
        {
            actionQueue.Enqueue(new LostConnectionToServiceMessage());
        }
    }
}
