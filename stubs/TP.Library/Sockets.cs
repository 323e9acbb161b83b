// Stand-in for the TP library's sockets (outside code, not served): called members only.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TP.Library.ProtocolHandlers;
using TP.Library.Threading.Sockets;

namespace TP.Library.Sockets
{
    /// <summary>
    /// Told of a socket's status changes and of each whole message its protocol handler reads.
    /// </summary>
    public interface ISocketCallerIF
    {
        void SocketStatus(BaseSocket socket, StatusSocketMessage.SocketStatusType type, string reason);

        void DataReceived(BaseSocket socket, object receivedData);
    }

    /// <summary>
    /// A socket whose receive thread hands what arrives to DataProtocolHandler and reports to
    /// CallerIF; a socket closed by its owner reports nothing more.
    /// </summary>
    public abstract class BaseSocket : IProtocolHandlerReceive
    {
        public enum ConnectionState
        {
            Disconnected, Connecting, Connected
        }

        protected Socket socket;

        public string Name { get; }

        public ConnectionState State { get; set; } = ConnectionState.Disconnected;

        public ProtocolHandler DataProtocolHandler { get; set; }

        public ISocketCallerIF CallerIF { get; set; }

        public byte[] ReceiveBuffer { get; } = new byte[65536];

        public EndPoint RemoteEndPoint { get; private set; }

        protected BaseSocket(string name)
        {
            Name = name;
        }

        public void Close()
        {
            State = ConnectionState.Disconnected;
            Socket closing = socket;
            socket = null;
            closing?.Close();
        }

        protected void Report(Socket from, StatusSocketMessage.SocketStatusType type, string reason)
        {
            if (socket == from)
            {
                CallerIF?.SocketStatus(this, type, reason);
            }
        }

        protected void StartReceiving(Socket receiving)
        {
            new Thread(() => Receive(receiving)) { Name = Name, IsBackground = true }.Start();
        }

        private void Receive(Socket receiving)
        {
            try
            {
                while (true)
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int count = receiving.SocketType == SocketType.Dgram
                        ? receiving.ReceiveFrom(ReceiveBuffer, ref from)
                        : receiving.Receive(ReceiveBuffer);
                    if (count == 0 && receiving.SocketType == SocketType.Stream)
                    {
                        Report(receiving, StatusSocketMessage.SocketStatusType.RemoteEndpointClosed, null);
                        return;
                    }

                    RemoteEndPoint = receiving.SocketType == SocketType.Dgram ? from : receiving.RemoteEndPoint;
                    bool complete = DataProtocolHandler.ReceiveComplete(count, this, null, null);
                    while (complete)
                    {
                        CallerIF?.DataReceived(this, DataProtocolHandler.ReceivedData);
                        complete = DataProtocolHandler.ReceiveComplete(0, this, null, null);
                    }
                }
            }
            catch (Exception e)
            {
                Report(receiving, StatusSocketMessage.SocketStatusType.ReceiveFailed, e.Message);
            }
        }
    }
}

namespace TP.Library.Sockets.Connectionless
{
    /// <summary>
    /// A UDP socket bound to a port, receiving datagrams from anyone.
    /// </summary>
    public class UdpServer : BaseSocket
    {
        public UdpServer(string name) : base(name)
        {
        }

        public void Open(int port)
        {
            Socket opening = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            opening.Bind(new IPEndPoint(IPAddress.Any, port));
            socket = opening;
            State = ConnectionState.Connecting;
            Report(opening, StatusSocketMessage.SocketStatusType.Connected, null);
            StartReceiving(opening);
        }
    }
}

namespace TP.Library.Sockets.Connected
{
    /// <summary>
    /// A TCP client socket; Connect reports Connected or ConnectFailed, then it receives until the
    /// other end closes.
    /// </summary>
    public class TcpClientSocket : BaseSocket
    {
        public TcpClientSocket(string name) : base(name)
        {
        }

        public void Connect(IPEndPoint endPoint)
        {
            Socket connecting = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket = connecting;
            State = ConnectionState.Connecting;
            connecting.BeginConnect(endPoint, result =>
            {
                try
                {
                    connecting.EndConnect(result);
                }
                catch (Exception e)
                {
                    Report(connecting, StatusSocketMessage.SocketStatusType.ConnectFailed, e.Message);
                    return;
                }
                Report(connecting, StatusSocketMessage.SocketStatusType.Connected, null);
                StartReceiving(connecting);
            }, null);
        }
    }
}
