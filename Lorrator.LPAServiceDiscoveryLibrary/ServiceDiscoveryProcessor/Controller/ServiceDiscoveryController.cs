/*
 * Drives UDP service discovery as a state machine paced by a timer and run on the discovery
 * thread. Initialise picks subnet broadcast addresses, either from the configured interfaces or
 * from every active IPv4 interface. Connected starts a cycle that sends one request per address
 * through CommsTalker and then waits for a reply. ProcessTimer counts processingTimeout down by
 * the tick length and moves between Idle, Sending and Waiting when it expires. The first response
 * in a cycle goes to ConnectionListener and StatusTalker, and further cycles stop until a
 * LostConnectionToServiceMessage arrives through ProcessAction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.Library.Discovery.Protocols;
using Lorrator.Library.Network;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Messages;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces;

namespace Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Controller
{
    class ServiceDiscoveryController
    {
        /// <summary>
        /// Single shared instance, made by CreateInstance and used by the discovery thread for
        /// every call.
        /// </summary>
        internal static ServiceDiscoveryController Instance;

        private ServiceDiscoveryConfiguration configuration;
        /// <summary>
        /// True while discovery should keep cycling; cleared once a response is passed to
        /// StatusTalker, and set again by VisitAction for a lost connection.
        /// </summary>
        private bool broadcastDetect = true;
        /// <summary>
        /// Length of the reply window after the last address is sent, and also the idle delay used
        /// when nothing can be sent.
        /// </summary>
        private const int BroadcastResponseTimeout = 200;  // ms
        private const int SendNextRequestTimeout = 50;  // ms
        /// <summary>
        /// Milliseconds left before ProcessTimer acts on broadcastState; it may go negative, and
        /// any value at or below zero counts as expired.
        /// </summary>
        private int processingTimeout;
        /// <summary>
        /// Addresses still to be sent in the current cycle, taken from the front one per expiry.
        /// </summary>
        List<IPAddress> currentBroadcasts = new List<IPAddress>();

        /// <summary>
        /// Set when a cycle starts and cleared by GoIdle or by the first response, so replies
        /// arriving after the window closes are ignored.
        /// </summary>
        private bool expectingResponse;
        /// <summary>
        /// Set by Connected; until then each tick only resets to Idle with no delay.
        /// </summary>
        private bool connected;

        public IEventListener EventListener { get; set; }
        public ICommsTalker CommsTalker { get; set; }
        public IConnectionListener ConnectionListener { get; set; }
        public IStatusTalker StatusTalker { get; set; }

        /// <summary>
        /// On expiry, Idle starts a new cycle, Sending sends the next queued address and Waiting
        /// ends the reply window.
        /// </summary>
        enum BroadcastState
        {
            Idle,
            Sending,
            Waiting
        }

        BroadcastState broadcastState;

      // local NIC subnet broadcast addresses
        private List<IPAddress> broadcasts;

        /// <summary>
        /// Must run before Connected, since SendRequest reads broadcasts. A non-empty NICs list
        /// selects interfaces by name; without one, every active IPv4 interface is used.
        /// </summary>
        public void Initialise(ServiceDiscoveryConfiguration configuration)
        {
            this.configuration = configuration;

            // get list of local network interfaces
            var availableNICS = NICHelper.ActiveIPv4List;            
   
            bool anyNICListed = false;
            List<string> nicNames = new List<string>();

            // was NIC list specified?
            if (configuration.NICs != null && configuration.NICs.Count > 0)
            {
                anyNICListed = true;
                try
                {
                    foreach (string NIC in configuration.NICs)
                    {
                        // Names are compared exactly and case-sensitively; a name listed twice
                        // adds its broadcast address twice, so that address gets two requests per
                        // cycle.
                        IPv4NIC nic = availableNICS.FirstOrDefault(f => f.Name == NIC);
                        if (nic != null)
                        {
                            if (broadcasts == null)
                                broadcasts = new List<IPAddress>();
                            broadcasts.Add(nic.BroadcastAddress);
                            nicNames.Add(nic.Name);
                        }
                        else
                        {
                            // An unmatched name is only reported. When a list is given there is no
                            // fallback to all interfaces, so if no name matches, broadcasts stays
                            // null and every cycle goes idle without sending.
                            if (EventListener != null)
                            {
                                EventListener.ProcessError(new EventErrorMessage()
                                {
                                    Text = string.Format("Can not retrieve subnet mask for {0}", NIC)});
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // no NIC list provided - or it failed
            if (!anyNICListed && broadcasts == null)
            {
                // Reached only when no NICs list was given; a null or empty interface list leaves
                // broadcasts null.
                if (availableNICS != null && availableNICS.Count > 0)
                {
                    broadcasts = new List<IPAddress>();
                    foreach (var nic in availableNICS)
                    {
                        broadcasts.Add(nic.BroadcastAddress);
                        nicNames.Add(nic.Name);
                    }
                }
            }

            // report NICs used
            if (EventListener != null)
            {
                // Reports the interfaces actually chosen, not the configured names.
                foreach (string nicName in nicNames)
                {
                    EventListener.ProcessDebug(new EventDebugMessage() { Text = string.Format("Using NIC '{0}'", nicName) });
                }
            }
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Called on the socket's Connected status; starts the first cycle at once instead of
        /// waiting for a tick.
        /// </summary>
        internal void Connected()
        {
            connected = true;

            // time to send a request
            SendRequest();
        }

        /// <summary>
        /// Sends the front queued address and sets the next expiry: 20 ms while more remain,
        /// otherwise the 200 ms reply window. With three addresses and 50 ms ticks, the first goes
        /// out on Connected and the second and third on the next two ticks. The window then closes
        /// four ticks later (200, 150, 100, 50, 0). An empty queue idles for 1000 ms. Returns true
        /// when a request was sent.
        /// </summary>
        private bool SendSingleRequest()
        {
            bool requestsOutstanding = false;

            if (currentBroadcasts.Count > 0)
            {
                IPAddress ip = currentBroadcasts[0];
                currentBroadcasts.RemoveAt(0);

                ServiceDiscoveryRequestMessage request = new ServiceDiscoveryRequestMessage()
                {
                    Port = configuration.TransmitPort,
                    Destination = ip
                };
                CommsTalker.Send(request);

                requestsOutstanding = true;

                if (currentBroadcasts.Count > 0)
                {
                    // send another shortly
                    processingTimeout = 20;
                    broadcastState = BroadcastState.Sending;
                }
                else
                {
                    // wait for responses
                    processingTimeout = BroadcastResponseTimeout;
                    broadcastState = BroadcastState.Waiting;
                }
            }
            else
            {
                // go idle after delay
                GoIdle(1000);
            }

            return requestsOutstanding;
        }

        /// <summary>
        /// Starts a cycle by queuing every broadcast address. AddRange appends to any addresses
        /// still queued, so a call made mid-cycle sends the whole set again behind the remaining
        /// ones. With no talker or no addresses, it idles for 200 ms and tries again on the next
        /// expiry.
        /// </summary>
        private void SendRequest()
        {
            processingTimeout = SendNextRequestTimeout;
            if (CommsTalker != null)
            {
                if (broadcasts != null && broadcasts.Count > 0)
                {
                    expectingResponse = true;

                    currentBroadcasts.AddRange(broadcasts);

                    // send out broadcast
                    SendSingleRequest();
                }
                else
                {
                    // go idle with delay
                    GoIdle(BroadcastResponseTimeout);
                }
            }
            else
            {
                // go idle with delay
                GoIdle(BroadcastResponseTimeout);
            }
        }

        internal void Disconnected()
        {
        }

        /// <summary>
        /// Called on each thread tick with the tick length in ms, which is 50 from the discovery
        /// thread. Nothing happens until processingTimeout reaches zero or below; then the current
        /// state is acted on. Once discovery has stopped, each tick just resets to Idle with a 200
        /// ms delay and sends nothing.
        /// </summary>
        internal void ProcessTimer(int id, int timeout)
        {
            if (connected)
            {
                if (broadcastDetect)
                {
                    processingTimeout -= timeout;

                    // timed out?
                    if (processingTimeout > 0)
                    {
                        return;
                    }

                    // action timeout
                    switch (broadcastState)
                    {
                        case BroadcastState.Idle:
                            SendRequest();
                            break;
                        case BroadcastState.Sending:
                            SendSingleRequest();
                            break;
                        case BroadcastState.Waiting:
                            // The reply window closed without an accepted response; idling with
                            // zero delay lets the next tick start a new cycle.
                            GoIdle(0);
                            break;
                    }
                }
                else
                {
                    // go idle with delay
                    GoIdle(BroadcastResponseTimeout);
                }
            }
            else
            {
                // back online first
                GoIdle(0);                
            }
        }

        /// <summary>
        /// Returns to Idle and drops expectingResponse; the first expiry after delay ms starts a
        /// new cycle.
        /// </summary>
        private void GoIdle(int delay)
        {
            broadcastState = BroadcastState.Idle;
            expectingResponse = false;
            processingTimeout = delay;
        }

        public void ProcessConnectionInfo(string message)
        {
            // report as debug messages with EventListener

            if (EventListener != null)
            {
                EventListener.ProcessDebug(new EventDebugMessage() { Text = string.Format("Connection for UDP service discovery: {0}", message) });
            }
        }

        public void ProcessConnectionWarning(string reason)
        {
            // callback to UI with reason
            if (EventListener != null)
            {
                EventListener.ProcessInfo(new EventInfoMessage() { Text = string.Format("Connection to UDP service discovery warning: {0}", reason) });
            }
        }

        public void ProcessConnectionFailure(string reason)
        {
            // callback to UI with reason
            if (EventListener != null)
            {
                EventListener.ProcessError(new EventErrorMessage() { Text = string.Format("Lost connection to UDP service discovery: {0}", reason) });
            }
        }

        public void ProcessConnectionClosed()
        {
            // callback to UI that panel is offline
            if (EventListener != null)
            {
                EventListener.ProcessInfo(new EventInfoMessage() { Text = "Disconnected UDP service discovery" });
            }
        }

        #region ProcessData

        /// <summary>
        /// The dynamic argument makes overload resolution happen at run time, so a
        /// NetworkDiscoveryResponseMessage reaches its own VisitNetwork and any other type reaches
        /// the object overload. An exception from either is reported as debug and traced instead of
        /// being thrown to the socket loop.
        /// </summary>
        public void ProcessReceived(object message)
        {
            // lookup and call correct visitor method for message
            try
            {
                dynamic payload = message;
                VisitNetwork(payload);
            }
            catch (Exception e)
            {
                string text = string.Format("Problem during ProcessReceived in Service discovery Controller (network): {0}", e.Message);

                // callback to UI with reason
                if (EventListener != null)
                {
                    EventListener.ProcessDebug(new EventDebugMessage() { Text = text });
                }
                Trace.WriteLine(text);
            }
        }

        /// <summary>
        /// Fallback for payload types with no specific overload; it only logs the type name.
        /// </summary>
        private void VisitNetwork(object payload)
        {
            string text = string.Format("Service discovery Controller unknown payload (network): {0}", payload.GetType().Name);

            // callback to UI with reason
            if (EventListener != null)
            {
                EventListener.ProcessDebug(new EventDebugMessage() { Text = text });
            }
            Trace.WriteLine(text);
        }

        /// <summary>
        /// Only the first response while a cycle is open counts. Discovery stops only when
        /// StatusTalker is set; with just a ConnectionListener the name is reported but cycles
        /// continue, so a later cycle can report again.
        /// </summary>
        private void VisitNetwork(NetworkDiscoveryResponseMessage payload)
        {
            if (expectingResponse)
            {
                expectingResponse = false;
                if (ConnectionListener != null)
                {
                    ConnectionListener.DiscoveredServiceName(payload.Server);
                }
                if (StatusTalker != null)
                {
                    broadcastDetect = false;
                    StatusTalker.DiscoveredServer(payload);
                }
            }
        }

        #endregion

        #region ProcessActions

        /// <summary>
        /// Uses the same run-time dispatch as ProcessReceived, for messages taken from the thread's
        /// action queue.
        /// </summary>
        public void ProcessAction(object message)
        {
            // lookup and call correct visitor method for message
            try
            {
                dynamic payload = message;
                VisitAction(payload);
            }
            catch (Exception e)
            {
                string text = string.Format("Problem during ProcessReceived in Service discovery Controller (action): {0}", e.Message);

                // callback to UI with reason
                if (EventListener != null)
                {
                    EventListener.ProcessDebug(new EventDebugMessage() { Text = text });
                }
                Trace.WriteLine(text);
            }
        }

        private void VisitAction(object payload)
        {
            string text = string.Format("Service discovery Controller unknown payload (action): {0}", payload.GetType().Name);

            // callback to UI with reason
            if (EventListener != null)
            {
                EventListener.ProcessDebug(new EventDebugMessage() { Text = text });
            }
            Trace.WriteLine(text);
        }

        /// <summary>
        /// Resumes discovery at once instead of waiting for the next expiry.
        /// </summary>
        private void VisitAction(LostConnectionToServiceMessage payload)
        {
            broadcastDetect = true;
            SendRequest();
        }

        /// <summary>
        /// Creates the shared instance only on the first call, so a restarted thread gets the same
        /// object with its fields as they were left.
        /// </summary>
        public static void CreateInstance()
        {
            if (Instance == null)
            {
                Instance = new ServiceDiscoveryController();
            }
        }

        #endregion
    }
}
