using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lorrator.Library.DataEntities;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Controller;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces;
using Lorrator.LPAStatus;
using Lorrator.LPAStatus.MQTTCommsProcessor;
using Lorrator.LPAStatus.MQTTCommsProcessor.Controller;
using Lorrator.LPAStatus.ViewModel;
using Lorrator.StatusLibrary;
using Lorrator.StatusLibrary.DataEntities;
using uPLibrary.Networking.M2Mqtt.Messages;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lorrator.Tests
{
    public class LPAStatusTests
    {
        /// <summary>
        /// Kept in the test output folder; the network test deletes it, and the MQTT test writes it
        /// and deletes it again in finally.
        /// </summary>
        private static readonly string ConfigurationFile = Path.Combine(AppContext.BaseDirectory, "MQTTStatusClientConfiguration.xml");

        private readonly List<string> lines = new List<string>();

        private void Add(string line)
        {
            lock (lines)
            {
                lines.Add(line);
            }
        }

        /// <summary>
        /// Counts lines that start with the given text, so a longer line with the same start is
        /// counted too.
        /// </summary>
        private int Count(string line)
        {
            lock (lines)
            {
                return lines.Count(l => l.StartsWith(line));
            }
        }

        /// <summary>
        /// Sleeps 50 milliseconds before each check and fails the test if the condition is still
        /// false after 15 seconds.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            Assert.True(SpinWait.SpinUntil(() => { Thread.Sleep(50); return condition(); }, TimeSpan.FromSeconds(15)));
        }

        [Fact]
        public void NetworkPathShowsTheServiceAndMarksDevicesWhenTheConnectionIsLost()
        {
            File.Delete(ConfigurationFile);
            ServiceDiscoveryController.Instance = null;
            // Port 0 gives a free TCP port, and discovery uses the default port 50005 rather than
            // the 50105 of the discovery test.
            var service = new StatusService.StatusService("Line Service", 0);
            StatusViewModel view = Program.Start(Add);
            try
            {
                // Exactly one connection, seen from both ends: one reported line and one accepted
                // client.
                WaitFor(() => Count("Service state: Connected") == 1 && service.ClientCount == 1);
                Assert.Equal("Line Service", view.ServiceName);

                // Two devices, then two results for AA:01 (tests 1 and 2) and one for AA:02, then
                // the message service state; Command gives true only for a line it knows.
                foreach (string line in new[] { "device,AA:01,Dev1", "device,AA:02,Dev2", "result,AA:01,1,2026-12-14 10:00:00,1,2,3,4,5,6,7,8",
                    "result,AA:01,2,2026-12-14 10:05:00,11,12,13,14,15,16,17,18", "result,AA:02,1,2026-12-14 10:01:00,21,22,23,24,25,26,27,28", "service,OK" })
                {
                    Assert.True(service.Command(line));
                }
                // The service state is sent last over the same TCP connection, so once it shows,
                // the asserts below expect every earlier frame to have been applied.
                WaitFor(() => Count("Message service: OK") == 1);
                // The device shows the counts of its latest result, test 2 (11 to 18), while both
                // results are kept in PreviousResults.
                Assert.Equal(new[] { 11, 12, 13, 14, 15, 16, 17, 18 }, view.Devices["AA:01"].FullInfo.Counts);
                Assert.Equal(2, view.Devices["AA:01"].PreviousResults.Count);
                Assert.Equal("Dev2", view.Devices["AA:02"].FullInfo.ID);
                Assert.Equal(21, view.Devices["AA:02"].FullInfo.Counts[0]);

                // Dropping the client must make the program find the service and connect again,
                // giving a second connected line.
                service.Command("close");
                WaitFor(() => Count("Service state: Connected") == 2);
                // After the connection is lost, every device is expected to show 0 percent
                // complete and to have a disconnection time.
                Assert.All(view.Devices.Values, d => Assert.Equal(0.0, d.FullInfo.PercentageComplete));
                Assert.All(view.Devices.Values, d => Assert.NotNull(d.DisconnectedTime));
                // The service name is reported once per connection.
                Assert.Equal(2, Count("Service: Line Service"));
            }
            finally
            {
                Program.Stop();
                service.Stop();
            }
        }

        /// <summary>
        /// Starts a tool and waits for it to exit; standard error is redirected, so the tool's
        /// messages stay out of the test output.
        /// </summary>
        private static void Run(string program, params string[] arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { RedirectStandardError = true }))
            {
                process.WaitForExit();
            }
        }

        [Fact]
        public void MqttPathEncryptsItsConfigurationAndShowsPublishedResults()
        {
            // Binding port 0 and releasing it at once finds a free port for the broker.
            string folder = Directory.CreateTempSubdirectory().FullName;
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // Creates the password file with user lpa and password secret; -b takes the password
            // from the command line.
            Run("mosquitto_passwd", "-c", "-b", folder + "/passwords", "lpa", "secret");
            // The broker listens only on loopback at that port and admits only clients whose name
            // and password are in the file.
            File.WriteAllText(folder + "/mosquitto.conf", string.Format("user root\nlistener {0} 127.0.0.1\nallow_anonymous false\npassword_file {1}/passwords\n", port, folder));
            Process broker = Process.Start(new ProcessStartInfo("mosquitto", string.Format("-c {0}/mosquitto.conf", folder)) { RedirectStandardError = true });
            // Every topic gets the prefix lab/, the Root in the configuration below; each publish
            // ends before the next starts, so the broker receives them in order.
            void Publish(string topic, string payload) => Run("mosquitto_pub", "-p", port.ToString(), "-u", "lpa", "-P", "secret", "-t", "lab/" + topic, "-m", payload);

            // Written in plain text with the password, naming itself as EncryptFilename; the
            // checks after start-up expect the program to have replaced it with an encrypted copy.
            TP.Library.Helpers.XmlHelper.Write(ConfigurationFile, new MQTTStatusClientConfiguration
            {
                ConnectionInformation = new ConnectionInformation { Broker = "127.0.0.1", Port = port, UserName = "lpa", Password = "secret", Root = "lab/", EncryptFilename = ConfigurationFile }
            });
            MQTTCommsController.Instance = null;
            CultureInfo culture = CultureInfo.CurrentCulture;
            // In de-DE the comma is the decimal separator and the dot groups digits, so "45.5"
            // parsed with the current culture would give 455. The RH check below therefore shows
            // that the program's parsing does not depend on the culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                StatusViewModel view = Program.Start(Add);
                // Over MQTT the broker address is reported as the service name.
                WaitFor(() => Count("Service: 127.0.0.1") == 1);
                string written = File.ReadAllText(ConfigurationFile);
                Assert.Contains("<Encrypted>true</Encrypted>", written);
                Assert.DoesNotContain("secret", written);
                Assert.DoesNotContain("EncryptFilename", written);

                // State 1 is published on every poll because a message sent before the program has
                // subscribed reaches no one; 1 is expected to give HardwareOK.
                WaitFor(() => { Publish("State", "1"); return view.ServiceState == ServerConnectionState.HardwareOK; });
                // Test number 5 and its time, eight counts, then tagged fields: RH 45.5, TP the
                // temperature 21.25, and CA:H a high contamination alarm.
                Publish("dev1", "5,2026-12-14 10:00:00,1,2,3,4,5,6,7,8,RH:45.5,TP:21.25,CA:H");
                WaitFor(() => Count("Device updated: dev1") == 1);
                FullDeviceInfo dev1 = view.Devices["dev1"].FullInfo;
                Assert.Equal((45.5, 21.25, HardwareAlarm.AlarmType.High), (dev1.RH, dev1.Temperature, dev1.ContaminationAlarm));

                // A result with only two counts; the PreviousResults check below expects it to be
                // left out, keeping tests 5 and 7.
                Publish("dev1", "6,2026-12-14 10:05:00,1,2");
                Publish("dev1", "7,2026-12-14 10:10:00,11,12,13,14,15,16,17,18");
                // A JSON payload, whose device is keyed below by the full topic lab/dev2, while
                // the text payloads are keyed dev1 without the root; SerialNumber 77 becomes the
                // ID and count4 the first count.
                Publish("dev2", "{\"SerialNumber\":77,\"TestNumber\":3,\"TestDateTime\":\"2026-12-14T10:00:00\",\"count4\":9,\"count6\":8,\"count14\":7,\"count21\":6,\"count25\":5,\"count38\":4,\"count50\":3,\"count70\":2,\"RH\":40.5}");
                // State 0 is published last; once it has given HardwareReceiving, the earlier
                // messages are expected to have been handled.
                Publish("State", "0");
                WaitFor(() => view.ServiceState == ServerConnectionState.HardwareReceiving);
                Assert.Equal(new[] { 5, 7 }, view.Devices["dev1"].PreviousResults.Select(r => r.TestNumber));
                Assert.Equal(11, view.Devices["dev1"].FullInfo.Counts[0]);
                Assert.Equal(("77", 9, 40.5), (view.Devices["lab/dev2"].FullInfo.ID, view.Devices["lab/dev2"].FullInfo.Counts[0], view.Devices["lab/dev2"].FullInfo.RH));
                Program.Stop();

                // Starting again reads the file that is now encrypted; a second service line shows
                // that it still gives working credentials.
                MQTTCommsController.Instance = null;
                Program.Start(Add);
                WaitFor(() => Count("Service: 127.0.0.1") == 2);
                Program.Stop();

                // An encrypted copy that cannot be written still leaves usable credentials.
                TP.Library.Helpers.XmlHelper.Write(ConfigurationFile, new MQTTStatusClientConfiguration
                {
                    ConnectionInformation = new ConnectionInformation { Broker = "127.0.0.1", Port = port, UserName = "lpa", Password = "secret", Root = "lab/", EncryptFilename = folder + "/missing/copy.xml" }
                });
                MQTTCommsController.Instance = null;
                Program.Start(Add);
                WaitFor(() => Count("Service: 127.0.0.1") == 3);
            }
            finally
            {
                // Restored first, so the culture does not leak into other tests even if a later
                // cleanup step throws.
                CultureInfo.CurrentCulture = culture;
                Program.Stop();
                broker.Kill();
                File.Delete(ConfigurationFile);
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Feeds State messages straight to the controller, with no broker; the view model is the
        /// connection listener, whose state is read after each message.
        /// </summary>
        [Fact]
        public void StateMessagesSetTheHardwareState()
        {
            var view = new StatusViewModel();
            var controller = new MQTTCommsController(new MQTTStatusClientConfiguration { ConnectionInformation = new ConnectionInformation { Root = "lab/" } })
            {
                ConnectionListener = view
            };
            var states = new List<ServerConnectionState>();
            // Traced against the expected list: x at the start gives DisconnectFromMQTT, 1 gives
            // HardwareOK, x after it HardwareStopped, 0 HardwareReceiving, x after that leaves
            // HardwareReceiving, and 10 gives HardwareStopped.
            foreach (string payload in new[] { "x", "1", "x", "0", "x", "10" })
            {
                controller.ProcessReceivedMessage(new MqttMsgPublishEventArgs("lab/State", Encoding.ASCII.GetBytes(payload)));
                states.Add(view.ServiceState);
            }

            Assert.Equal(new[] { ServerConnectionState.DisconnectFromMQTT, ServerConnectionState.HardwareOK, ServerConnectionState.HardwareStopped,
                ServerConnectionState.HardwareReceiving, ServerConnectionState.HardwareReceiving, ServerConnectionState.HardwareStopped }, states);
        }
    }
}
