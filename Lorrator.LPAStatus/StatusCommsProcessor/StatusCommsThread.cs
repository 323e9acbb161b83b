/*
 * Connects to a status service that discovery has found and turns what arrives into data-model and
 * view updates, all on one message thread. Two queues feed the thread: discovery replies, passed
 * in by DiscoveredServer from the discovery thread, and socket events, which ClientSocketAdapter
 * puts on socketQueue. A reply marks the service Discovered and connects to its endpoint. A
 * Connected status marks it connected, while any other status closes the socket, marks it
 * disconnected and asks DiscoveryTalker to search again. Data frames are sent to a data model
 * according to their type. DiscoveryStarting hands discovery this object as its talker, together
 * with the view model as connection listener.
 */
using System.Diagnostics;
using System.Net;
using Lorrator.Library.Discovery.Protocols;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces;
using Lorrator.LPAStatus.DataModel;
using Lorrator.LPAStatus.StatusCommsProcessor.Interfaces;
using Lorrator.StatusLibrary.DataEntities;
using Lorrator.StatusLibrary.Protocols;
using TP.Library.Sockets.Connected;
using TP.Library.Threading;
using TP.Library.Threading.Sockets;

namespace Lorrator.LPAStatus.StatusCommsProcessor
{
    /// <summary>
    /// Runs the connection to the discovered status service on one message thread: each frame goes
    /// to the data models, and a lost connection marks the devices disconnected and starts
    /// discovery again.
    /// </summary>
    public class StatusCommsThread : IDiscoveryStartingListener, IStatusTalker, IStatusCommsTalker
    {
        const int ThreadQueueID = 0;
        /// <summary>
        /// Identifiers given to AddEventCallback to tell the two queue callbacks apart.
        /// </summary>
        const int SocketQueueID = 1;

        private MessageThread thread;
        private TcpClientSocket socket;

        // thread-safe queue of discovered servers
        private readonly ThreadQueue<NetworkDiscoveryResponseMessage> actionQueue = new ThreadQueue<NetworkDiscoveryResponseMessage>();

        // thread-safe queue of socket messages
        private readonly ThreadQueue<SocketMessage> socketQueue = new ThreadQueue<SocketMessage>("Status Service Interface");

        /// <summary>
        /// Set by the program's start-up before Start, and it may be null, hence the
        /// null-conditional call on loss.
        /// </summary>
        public IDiscoveryTalker DiscoveryTalker { get; set; }

        /// <summary>
        /// Read again on each use rather than stored, and callers allow for null.
        /// </summary>
        private static IConnectionListener ConnectionListener => RetrieveViewModel.GetStatusViewModel();

        public void Start()
        {
            thread = new MessageThread("Status Service Interface");
            thread.StartDelegate = new MessageThread.StartStopDelegate(ThreadStart);
            thread.StopDelegate = new MessageThread.StartStopDelegate(ThreadStop);
            thread.AddEventCallback(actionQueue.DataAvailableEvent, ThreadQueueID, new MessageThread.MessageThreadDelegate(ThreadProcessMessage), 100);
            // Both queues are registered before thread.Start, so neither can signal an
            // unregistered event.
            thread.AddEventCallback(socketQueue.DataAvailableEvent, SocketQueueID, new MessageThread.MessageThreadDelegate(ThreadSocketMessage), 100);
            thread.Start();
        }

        public void Stop()
        {
            thread.Stop();
        }

        private void ThreadStart()
        {
            socket = new TcpClientSocket("Status Service Client");
            // The adapter turns socket events into messages on socketQueue, which
            // ThreadSocketMessage then handles on this thread.
            socket.CallerIF = new ClientSocketAdapter(socketQueue);
        }

        private void ThreadStop()
        {
            socket.Close();
        }

        /// <summary>
        /// Discovery calls this as it starts, getting this object as the talker it reports servers
        /// to and the view model as the listener for connection states.
        /// </summary>
        IStatusTalker IDiscoveryStartingListener.DiscoveryStarting(out IConnectionListener connectionListener)
        {
            connectionListener = ConnectionListener;
            return this;
        }

        /// <summary>
        /// Called on the discovery thread, so the server is queued for this one.
        /// </summary>
        void IStatusTalker.DiscoveredServer(NetworkDiscoveryResponseMessage response)
        {
            actionQueue.Enqueue(response);
        }

        void IStatusCommsTalker.Connect(IPEndPoint endPoint)
        {
            // each connection starts with no partial frame
            socket.DataProtocolHandler = new StatusProtocolHandler();
            // The outcome is not returned here but comes back later as a StatusSocketMessage on
            // socketQueue.
            socket.Connect(endPoint);
        }

        private void ThreadProcessMessage(int id)
        {
            NetworkDiscoveryResponseMessage response = actionQueue.Dequeue();
            // Every queued reply is handled in turn, and each one calls Connect with its own
            // endpoint.
            while (response != null)
            {
                // The data model is updated before the view is told, and the connect follows both.
                DataModelLocator.ServiceStatusDataModel.Discovered();
                ConnectionListener?.ConnectedToService(ServerConnectionState.Discovered);
                ((IStatusCommsTalker)this).Connect(response.EndPoint);

                response = actionQueue.Dequeue();
            }
        }

        private void ThreadSocketMessage(int id)
        {
            SocketMessage socketMessage = socketQueue.Dequeue();
            while (socketMessage != null)
            {
                if (socketMessage is StatusSocketMessage statusSocketMessage)
                {
                    // Called before Type is read.
                    statusSocketMessage.UpdateSocketState();
                    // Only Connected counts as success, and every other status type is handled as
                    // a lost connection.
                    if (statusSocketMessage.Type == StatusSocketMessage.SocketStatusType.Connected)
                    {
                        DataModelLocator.ServiceStatusDataModel.Connected();
                        ConnectionListener?.ConnectedToService(ServerConnectionState.Connected);
                    }
                    else
                    {
                        Trace.WriteLine(string.Format("Status service connection lost: {0} {1}", statusSocketMessage.Type, statusSocketMessage.Reason));
                        // The steps run in order: close the socket, mark the data model
                        // disconnected, set the view back to Discovered, then restart discovery,
                        // which in turn leads to a new DiscoveredServer.
                        socket.Close();
                        DataModelLocator.ServiceStatusDataModel.Disconnected();
                        ConnectionListener?.ConnectedToService(ServerConnectionState.Discovered);
                        DiscoveryTalker?.LostCommsToService();
                    }
                }
                else if (socketMessage is DataReceivedSocketMessage dataReceivedSocketMessage)
                {
                    ProcessReceived(dataReceivedSocketMessage.ReceivedData);
                }

                socketMessage = socketQueue.Dequeue();
            }
        }

        private static void ProcessReceived(object received)
        {
            // Frames are sorted by their runtime type; a null frame matches no type pattern and
            // ends in default, like any unknown type.
            switch (received)
            {
                case DeviceInformation deviceInformation:
                    DataModelLocator.ServiceStatusDataModel.Update(deviceInformation);
                    break;
                case StatusCollection statusCollection:
                    // The collection is passed with its own Identifier.
                    DataModelLocator.ServiceStatusDataModel.Update(statusCollection, statusCollection.Identifier);
                    break;
                case MessageServiceStatus messageServiceStatus:
                    // The state is set first, and then the whole status is applied.
                    DataModelLocator.MessageServiceStatusDataModel.MessageService(messageServiceStatus.State);
                    DataModelLocator.MessageServiceStatusDataModel.Update(messageServiceStatus);
                    break;
                case MessageClientStatus messageClientStatus:
                    DataModelLocator.MessageClientStatusDataModel.MessageClient(messageClientStatus.State);
                    DataModelLocator.MessageClientStatusDataModel.Update(messageClientStatus);
                    break;
                default:
                    Trace.WriteLine(string.Format("Status service sent an unknown frame: {0}", received));
                    break;
            }
        }
    }
}
