// Stand-in for the status service, a host program that is not rebuilt here. It answers discovery
// requests sent to the loopback broadcast address, and sends each client the status frames that
// the lines typed on its input describe.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Lorrator.Library.Discovery.Protocols;
using Lorrator.StatusLibrary.DataEntities;

namespace StatusService
{
    public class StatusService
    {
        public const int DiscoveryPort = 50005;

        private readonly string name;
        private readonly UdpClient discovery;
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public int ClientCount
        {
            get
            {
                lock (clients)
                {
                    return clients.Count;
                }
            }
        }

        /// <summary>
        /// Starts answering discovery on the loopback broadcast address, and accepting clients on
        /// 127.0.0.1 at tcpPort (0 takes a free one).
        /// </summary>
        public StatusService(string name, int tcpPort, int discoveryPort = DiscoveryPort)
        {
            this.name = name;
            listener = new TcpListener(IPAddress.Loopback, tcpPort);
            listener.Start();
            discovery = new UdpClient(new IPEndPoint(IPAddress.Parse("127.255.255.255"), discoveryPort));
            new Thread(Answer) { IsBackground = true }.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            discovery.Close();
            listener.Stop();
            Command("close");
        }

        private void Answer()
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] request = discovery.Receive(ref from);
                    ushort? port = NetworkDiscoveryProtocolHandler.RequestedPort(request, request.Length);
                    if (port != null)
                    {
                        using (var reply = new UdpClient())
                        {
                            byte[] packet = NetworkDiscoveryProtocolHandler.ResponsePacket(name, (ushort)Port);
                            reply.Send(packet, packet.Length, new IPEndPoint(from.Address, port.Value));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // closed
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                }
            }
            catch (Exception)
            {
                // stopped
            }
        }

        /// <summary>
        /// Sends the frame that one line describes to every client, or with "close" drops them;
        /// gives false for a line it does not know.
        /// </summary>
        public bool Command(string line)
        {
            string[] fields = line.Trim().Split(',');
            object message;
            switch (fields[0])
            {
                case "device":
                    message = new DeviceInformation()
                    {
                        FullInfo = new FullDeviceInfo() { HardwareAddress = fields[1], Address = fields[1], ID = fields[2], State = DeviceState.ConnectionState.Connected },
                        PreviousResults = new List<StatusResult>()
                    };
                    break;
                case "result":
                    message = new StatusCollection()
                    {
                        HardwareAddress = fields[1],
                        Address = fields[1],
                        Results = new List<StatusResult>()
                        {
                            new StatusResult()
                            {
                                TestNumber = int.Parse(fields[2]),
                                TestDateTime = DateTime.ParseExact(fields[3], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                                Count = fields.Skip(4).Take(8).Select(int.Parse).ToArray()
                            }
                        }
                    };
                    break;
                case "service":
                    message = new MessageServiceStatus() { State = Enum.Parse<MessageServiceStatus.MessageConnectionState>(fields[1]) };
                    break;
                case "client":
                    message = new MessageClientStatus() { State = Enum.Parse<MessageClientStatus.MessageConnectionState>(fields[1]) };
                    break;
                case "close":
                    lock (clients)
                    {
                        clients.ForEach(c => c.Close());
                        clients.Clear();
                    }
                    return true;
                default:
                    return false;
            }

            byte[] frame = Frame(message);
            lock (clients)
            {
                foreach (TcpClient client in clients)
                {
                    client.GetStream().Write(frame, 0, frame.Length);
                }
            }
            return true;
        }

        /// <summary>
        /// A status frame: five ASCII digits giving the byte length of the rest, the class name,
        /// then its XML.
        /// </summary>
        public static byte[] Frame(object message)
        {
            var xml = new StringBuilder();
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings() { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(message.GetType()).Serialize(writer, message);
            }
            byte[] body = Encoding.UTF8.GetBytes(message.GetType().Name + xml);
            return Encoding.ASCII.GetBytes(body.Length.ToString("D5")).Concat(body).ToArray();
        }

        public static void Main(string[] args)
        {
            string name = args.Length > 0 ? args[0] : "Status Service";
            var service = new StatusService(name, args.Length > 1 ? int.Parse(args[1]) : 50010);
            Console.WriteLine("{0} on 127.0.0.1:{1}", name, service.Port);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    if (!service.Command(line))
                    {
                        Console.WriteLine("device,<hardware address>,<id> | result,<hardware address>,<test number>,<yyyy-MM-dd HH:mm:ss>,<8 counts> | service,<state> | client,<state> | close");
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            service.Stop();
        }
    }
}
