// Stand-in for the TP library's socket messages (outside code, not served): socket events reach a
// message thread through a ThreadQueue.
using TP.Library.Sockets;

namespace TP.Library.Threading.Sockets
{
    public abstract class SocketMessage
    {
        public BaseSocket Socket { get; set; }
    }

    public class StatusSocketMessage : SocketMessage
    {
        public enum SocketStatusType
        {
            Connected, AddressResolutionFailed, ConnectFailed, ReceiveFailed, SendFailed, RemoteEndpointClosed
        }

        public SocketStatusType Type { get; set; }

        public string Reason { get; set; }

        /// <summary>
        /// Applies the event to the socket: Connected connects it, every other event disconnects it.
        /// </summary>
        public void UpdateSocketState()
        {
            Socket.State = Type == SocketStatusType.Connected ? BaseSocket.ConnectionState.Connected : BaseSocket.ConnectionState.Disconnected;
        }
    }

    public class DataReceivedSocketMessage : SocketMessage
    {
        public object ReceivedData { get; set; }
    }

    /// <summary>
    /// Queues a socket's events for the message thread that owns the queue.
    /// </summary>
    public class ClientSocketAdapter : ISocketCallerIF
    {
        private readonly ThreadQueue<SocketMessage> queue;

        public ClientSocketAdapter(ThreadQueue<SocketMessage> queue)
        {
            this.queue = queue;
        }

        public void SocketStatus(BaseSocket socket, StatusSocketMessage.SocketStatusType type, string reason)
        {
            queue.Enqueue(new StatusSocketMessage() { Socket = socket, Type = type, Reason = reason });
        }

        public void DataReceived(BaseSocket socket, object receivedData)
        {
            queue.Enqueue(new DataReceivedSocketMessage() { Socket = socket, ReceivedData = receivedData });
        }
    }
}
