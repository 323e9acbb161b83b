using System;
using System.Net;
using System.Text;
using TP.Library.ProtocolHandlers;

namespace Lorrator.Library.Discovery.Protocols
{
    /// <summary>
    /// A service's reply to a discovery request: its name, and the address and TCP port a client
    /// connects to.
    /// </summary>
    public class NetworkDiscoveryResponseMessage
    {
        public string Server { get; set; }

        public IPAddress Address { get; set; }

        public ushort Port { get; set; }

        public IPEndPoint EndPoint => new IPEndPoint(Address, Port);
    }

    /// <summary>
    /// Discovery datagrams are ASCII text: a request is "DISCOVER &lt;port to reply to&gt;", a reply
    /// "SERVICE &lt;TCP port&gt; &lt;server name&gt;", whose address is the one it came from.
    /// </summary>
    public class NetworkDiscoveryProtocolHandler : ProtocolHandler
    {
        private const string Request = "DISCOVER ";
        private const string Response = "SERVICE ";

        public static byte[] RequestPacket(ushort listenPort)
        {
            return Encoding.ASCII.GetBytes(Request + listenPort);
        }

        /// <summary>
        /// The port a request asks to be answered on, or null when the datagram is no request.
        /// </summary>
        public static ushort? RequestedPort(byte[] packet, int length)
        {
            string text = Encoding.ASCII.GetString(packet, 0, length);
            return text.StartsWith(Request) && ushort.TryParse(text.Substring(Request.Length), out ushort port) ? port : null;
        }

        public static byte[] ResponsePacket(string server, ushort port)
        {
            return Encoding.ASCII.GetBytes(string.Format("{0}{1} {2}", Response, port, server));
        }

        /// <summary>
        /// Each datagram is whole: a reply becomes a NetworkDiscoveryResponseMessage, anything else
        /// stays as its text.
        /// </summary>
        public override bool ReceiveComplete(int bytesReceived, IProtocolHandlerReceive socket, AsyncCallback callback, object socketState)
        {
            string text = Encoding.ASCII.GetString(socket.ReceiveBuffer, 0, bytesReceived);
            string[] parts = text.Split(' ', 3);
            ReceivedData = text;
            if (text.StartsWith(Response) && parts.Length == 3 && ushort.TryParse(parts[1], out ushort port))
            {
                ReceivedData = new NetworkDiscoveryResponseMessage()
                {
                    Server = parts[2],
                    Address = ((IPEndPoint)socket.RemoteEndPoint).Address,
                    Port = port
                };
            }
            return bytesReceived > 0;
        }
    }
}
