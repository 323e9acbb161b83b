using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.Discovery.Protocols;
using Lorrator.LPAServiceDiscoveryLibrary;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Controller;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Xunit;

namespace Lorrator.Tests
{
    public class DiscoveryTests
    {
        // The caller's side of discovery: it hands itself in as status talker and connection listener.
        private class Finder : IDiscoveryStartingListener, IStatusTalker, IConnectionListener
        {
            /// <summary>
            /// Discovery callbacks arrive on other threads; this collection lets the test wait,
            /// with a timeout, for each response in arrival order.
            /// </summary>
            public readonly BlockingCollection<NetworkDiscoveryResponseMessage> Found = new BlockingCollection<NetworkDiscoveryResponseMessage>();
            public string Name;

            /// <summary>
            /// Returns itself both as the status talker and, through the out parameter, as the
            /// connection listener, so every discovery callback lands on this one object.
            /// </summary>
            public IStatusTalker DiscoveryStarting(out IConnectionListener connectionListener)
            {
                connectionListener = this;
                return this;
            }

            public void DiscoveredServer(NetworkDiscoveryResponseMessage response) => Found.Add(response);

            public void DiscoveredServiceName(string server) => Name = server;

            public void ConnectedToService(ServerConnectionState state) { }

            public void ConnectedToMessageService(bool connected) { }
        }

        /// <summary>
        /// Keeps the text of debug and error events in arrival order and drops info events, so a
        /// test can compare the exact lists.
        /// </summary>
        private class Recorder : IEventListener
        {
            public readonly List<string> Debug = new List<string>(), Errors = new List<string>();

            public void ProcessDebug(EventDebugMessage message) => Debug.Add(message.Text);

            public void ProcessInfo(EventInfoMessage message) { }

            public void ProcessError(EventErrorMessage message) => Errors.Add(message.Text);
        }

        [Fact]
        public void FindsTheServiceAndFindsItAgainAfterALostConnection()
        {
            // Clears a controller that an earlier test may have left in the static Instance.
            ServiceDiscoveryController.Instance = null;
            // Port 0 gives the service a free TCP port; 50105 is its discovery port and matches
            // the thread's TransmitPort below, while the thread listens on 50106.
            var service = new StatusService.StatusService("Test Service", 0, 50105);
            var finder = new Finder();
            var thread = new ServiceDiscoveryThread(new ServiceDiscoveryConfiguration { ListenPort = 50106, TransmitPort = 50105, NICs = new List<string> { "lo" } })
            {
                DiscoveryStartingListener = finder
            };
            try
            {
                thread.Start();

                Assert.True(finder.Found.TryTake(out NetworkDiscoveryResponseMessage first, 10000));
                Assert.Equal("Test Service", finder.Name);
                // The service puts its own TCP port in its reply, so the endpoint must be loopback
                // at service.Port.
                Assert.Equal(new IPEndPoint(IPAddress.Loopback, service.Port), first.EndPoint);
                // No second response within half a second: once a service is found, the thread is
                // expected to stop looking.
                Assert.False(finder.Found.TryTake(out _, 500));

                ((IDiscoveryTalker)thread).LostCommsToService();
                Assert.True(finder.Found.TryTake(out NetworkDiscoveryResponseMessage second, 10000));
                Assert.Equal(first.EndPoint, second.EndPoint);
            }
            finally
            {
                // Stopping both in finally releases the UDP and TCP ports even when an assertion
                // fails, so later tests can bind them.
                thread.Stop();
                service.Stop();
            }
        }

        [Fact]
        public void AListedAdapterThatDoesNotExistIsReportedAndSkipped()
        {
            var recorder = new Recorder();
            var controller = new ServiceDiscoveryController { EventListener = recorder };

            // nosuch0 comes first, so the expectations below show that a failing adapter neither
            // throws nor stops the next one from being used.
            controller.Initialise(new ServiceDiscoveryConfiguration { NICs = new List<string> { "nosuch0", "lo" } });

            Assert.Equal(new[] { "Can not retrieve subnet mask for nosuch0" }, recorder.Errors);
            Assert.Equal(new[] { "Using NIC 'lo'" }, recorder.Debug);
        }

        [Fact]
        public void TheAdapterListSkipsBlankAndStarLines()
        {
            // The helper must return lo and nothing else.
            Assert.Equal(new[] { "lo" }, ClientNICsHelper.ClientNICs());
        }
    }
}
