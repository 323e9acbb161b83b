/*
 * Turns MQTT broker connection events and messages under the configured root topic into connection
 * states and device results. Connected reports the broker once to ConnectionListener and
 * subscribes to every topic under the root. ProcessReceivedMessage strips the root from each
 * topic. It sends the subtopic "State" to the hardware state handler and treats every other
 * subtopic as a result line, parsed as JSON when it starts with '{' and as comma-separated fields
 * otherwise. Parsed results go to DataModelLocator.ServiceStatusDataModel, so
 * DataModelLocator.CreateInstance must have run first. One shared instance is kept through
 * CreateInstance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using Lorrator.Library.MQTT;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces;
using Lorrator.LPAStatus.DataModel;
using Lorrator.LPAStatus.MQTTCommsProcessor.Interfaces;
using Lorrator.StatusLibrary;
using Lorrator.StatusLibrary.DataEntities;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace Lorrator.LPAStatus.MQTTCommsProcessor.Controller
{
    internal class MQTTCommsController
    {
        #region Variables

        /// <summary>
        /// Assigned by the first CreateInstance call. Later calls keep it and ignore their
        /// configuration.
        /// </summary>
        internal static MQTTCommsController Instance;

        /// <summary>
        /// Number of characters removed from the front of each incoming topic. Example: root "lab/"
        /// has length 4, so "lab/State" becomes "State" and "lab/dev1" becomes "dev1".
        /// </summary>
        private int rootLength = int.MaxValue;

        private bool connected;
        /// <summary>
        /// Null before any connection event, true after Connected and false after Disconnected.
        /// Each transition is reported to the listener once. Because of the null start, a first
        /// Disconnected with no prior Connected is also reported.
        /// </summary>
        private bool? connectionStatus = null;
        /// <summary>
        /// While null, Connected and Disconnected report nothing and State messages are ignored.
        /// ChangeState still records the new state.
        /// </summary>
        public IConnectionListener ConnectionListener = null;
        private MQTTStatusClientConfiguration configuration = null;

        /// <summary>
        /// Last state passed to ChangeState. It lets a result message skip re-reporting HardwareOK
        /// and lets an unrecognised State byte detect a running device stopping. The multi-byte
        /// State path reports HardwareStopped without updating this field.
        /// </summary>
        private ServerConnectionState currentState = ServerConnectionState.Discovered;

        #endregion Variables

        #region Properties

        /// <summary>
        /// Set by the MQTT client side. While null, Connected makes no subscription.
        /// </summary>
        internal IClientSubscriberListener ClientSubscriberListener { get; set; } = null;

        #endregion Properties

        /// <summary>
        /// The root's length fixes the prefix stripped from every received topic, so
        /// ConnectionInformation.Root must be non-null here.
        /// </summary>
        public MQTTCommsController(MQTTStatusClientConfiguration configuration)
        {
            this.configuration = configuration;
            this.rootLength = configuration.ConnectionInformation.Root.Length;
        }

        internal void Initialise()
        {
        }

        /// <summary>
        /// The listener hears Connected and the broker name only when the previous status was not
        /// already true. The subscription, however, is made on every call that has a subscriber
        /// listener, for example after each reconnect.
        /// </summary>
        internal void Connected()
        {
            if (ConnectionListener != null)
            {
                if (connectionStatus != true)
                {
                    connectionStatus = true;
                    ChangeState(ServerConnectionState.Connected);
                    ConnectionListener.DiscoveredServiceName(this.configuration.ConnectionInformation.Broker);
                }
            }

            if (ClientSubscriberListener != null)
            {
                // "#" is the MQTT multi-level wildcard, so root "lab/" subscribes to "lab/#". The
                // root needs its trailing separator for "State" to match exactly: with root "lab",
                // the subtopic would be "/State" and go to result parsing.
                string topic = string.Format("{0}#",configuration.ConnectionInformation.Root);
                ClientSubscriberListener.Subscribe(topic);
            }

            connected = true;
        }

        private void ChangeState(ServerConnectionState state)
        {
            currentState = state;
            ConnectionListener?.ConnectedToService(state);

        }

        /// <summary>
        /// Reports a fall back to Discovered once per drop, and also on a first call when Connected
        /// never ran.
        /// </summary>
        internal void Disconnected()
        {
            if (ConnectionListener != null)
            {
                if (connectionStatus == true || connectionStatus == null)
                {
                    connectionStatus = false;
                    ChangeState(ServerConnectionState.Discovered);
                }
            }

            if (connected)
            {
                connected = false;
            }
        }

        internal void ProcessTimer()
        {
        }

        internal void ProcessReceived(object payload)
        {
        }

        internal void ProcessReceivedMessage(MqttMsgPublishEventArgs message)
        {
            try
            {
                // A topic shorter than the root makes Substring throw, and the catch below traces
                // and drops the message.
                var topic = message.Topic.Substring(rootLength);

                // Only the exact subtopic "State" is a state message. Any other subtopic,
                // including nested paths, is read as a device result.
                switch (topic)
                {
                    case "State":
                        ProcessStateMessage(message.Message);
                        break;

                    default:
                        // Both forms are passed because JSON results are keyed by the full topic
                        // and comma-separated results by the stripped subtopic.
                        ProcessNewResultMessage(message.Topic,topic, message.Message);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from dispatch or from comma-separated parsing ends here, and the
                // message is dropped.
                Trace.WriteLine("MQTT receive error:" + ex.Message);
            }
        }

        /// <summary>
        /// A one-byte payload '0' means HardwareReceiving and '1' means HardwareOK. Any other
        /// single byte means HardwareStopped, but only while the current state is HardwareOK. Empty
        /// or longer payloads report HardwareStopped straight to the listener.
        /// </summary>
        private void ProcessStateMessage(byte[] message)
        {
            if (ConnectionListener != null)
            {
                if (message.Length == 1)
                {
                    // The byte is taken as its character code, so the ASCII digits '0' and '1'
                    // match.
                    switch ((char) message[0])
                    {
                        case '0':
                            ChangeState(ServerConnectionState.HardwareReceiving);
                            break;

                        case '1':
                            ChangeState(ServerConnectionState.HardwareOK);
                            break;

                        // Unrecognised bytes while not HardwareOK leave the state unchanged, so a
                        // stop is reported only once.
                        default:
                            if (currentState == ServerConnectionState.HardwareOK)
                            {
                                ChangeState(ServerConnectionState.HardwareStopped);
                            }
                            break;
                    }
                }
                else
                {
                    ConnectionListener.ConnectedToService(ServerConnectionState.HardwareStopped);
                }
            }
        }

        /// <summary>
        /// Maps an alarm letter to its type. Matching is case-sensitive, so 'h' or any unlisted
        /// letter gives Unknown.
        /// </summary>
        HardwareAlarm.AlarmType LetterToAlarmType(char letter)
        {
            switch (letter)
            {
                case 'N':
                    return HardwareAlarm.AlarmType.None;

                case 'H':
                    return HardwareAlarm.AlarmType.High;

                case 'L':
                    return HardwareAlarm.AlarmType.Low;

                default:
                    return HardwareAlarm.AlarmType.Unknown;
            }
        }

        /// <summary>
        /// Any result moves the state to HardwareOK, reporting it only when the state was something
        /// else.
        /// </summary>
        private void ProcessNewResultMessage(string fullPath, string topic, byte[] message)
        {
            if (currentState != ServerConnectionState.HardwareOK)
            {
                ChangeState(ServerConnectionState.HardwareOK);
            }
            // An empty payload makes resultLine[0] throw. ProcessReceivedMessage then traces the
            // error and drops the message.
            var resultLine = Encoding.ASCII.GetString(message);
            // A leading '{' selects JSON; any other first character is parsed as comma-separated
            // fields.
            if (resultLine[0] == '{')
            {
                CreateFromJSON(fullPath, resultLine);
            }
            else
            {
                CreateFromCSV(topic, resultLine);
            }
        }

        /// <summary>
        /// Field 0 is the test number, field 1 the test time, and fields 2 to 9 are eight counts.
        /// Fields from 10 on are optional KEY:VALUE pairs. Example:
        /// "7,&lt;time&gt;,1,2,3,4,5,6,7,8,RH:45.5,TA:H" gives test 7, counts 1 to 8, RH 45.5 and a
        /// High temperature alarm. Fewer than ten fields makes an index throw. Integers and the
        /// time are parsed with the current culture.
        /// </summary>
        private void CreateFromCSV(string topic, string resultLine)
        {
            // The stripped subtopic serves as hardware address, address and identifier alike.
            var details = new StatusCollection()
            {
                HardwareAddress = topic,
                Address = topic,
                Identifier = topic,
                Results = new List<StatusResult>()
            };

            string[] split = resultLine.Split(',');
            var statusResult = new StatusResult()
            {
                TestNumber = Int32.Parse(split[0]),
                TestDateTime = DateTime.Parse(split[1]),
                Count = new int[]
                {       Int32.Parse(split[2]),
                        Int32.Parse(split[3]),
                        Int32.Parse(split[4]),
                        Int32.Parse(split[5]),
                        Int32.Parse(split[6]),
                        Int32.Parse(split[7]),
                        Int32.Parse(split[8]),
                        Int32.Parse(split[9])
                 }
            };
            // A complete result marks the device 100 percent done. Counts refers to the same array
            // as statusResult.Count.
            var info = new FullDeviceInfo()
            {
                HardwareAddress = topic,
                Address = topic,
                ID = topic,
                LastResultTime = DateTime.Parse(split[1]),
                PercentageComplete = 100.0,
                Counts = statusResult.Count
            };

            // Stays Int32.MaxValue unless a TI pair supplies the interval.
            details.TestInterval = Int32.MaxValue;
            for (int i = 10; i < split.Length; i++)
            {
                // A pair with no colon or more than one colon is skipped, and unknown keys are
                // ignored. RH and TP values parse with the invariant culture, so the decimal point
                // is always '.'.
                string[] specials = split[i].Split(':');
                if (specials.Length == 2)
                {
                    var value = specials[1];
                    switch (specials[0])
                    {
                        case "RF":
                            statusResult.GroupByAssociatedInformation = value;
                            break;

                        case "RH":
                            statusResult.RH = Double.Parse(value, CultureInfo.InvariantCulture);
                            info.RH = statusResult.RH.Value;
                            break;

                        case "TP":
                            statusResult.Temperature = Double.Parse(value, CultureInfo.InvariantCulture);
                            info.Temperature = statusResult.Temperature.Value;
                            break;

                        case "CA":
                            // Only the first character of the value is read for each alarm.
                            info.ContaminationAlarm = LetterToAlarmType(value[0]);
                            break;

                        case "TA":
                            info.TemperatureAlarm = LetterToAlarmType(value[0]);
                            break;

                        case "WA":
                            info.WatertAlarm = LetterToAlarmType(value[0]);
                            break;

                        case "BA":
                            // Any first letter other than 'N' counts as a battery failure.
                            info.BatteryFailure = value[0] != 'N';
                            break;

                        case "TI":
                            details.TestInterval = Int32.Parse(value);
                            break;

                        default:
                            break;
                    }
                }
            }

            details.Results.Add(statusResult);

            var deviceInfo = new DeviceInformation
            {
                FullInfo = info,
                PreviousResults = new List<StatusResult>()
            };
            // The device is registered first so that the collection update on the next line finds
            // it by address and only refreshes the view.
            DataModelLocator.ServiceStatusDataModel.Update(deviceInfo);
            DataModelLocator.ServiceStatusDataModel.Update(details,topic);
        }

        /// <summary>
        /// Parse failures are traced here, and the message is dropped.
        /// </summary>
        private void CreateFromJSON(string topic, string resultLine)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(resultLine);
            try
            {
                MQTTJSON sensorInformation = null;
                StatusResult statusResult = null;
                using (var stream = new MemoryStream(bytes))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(MQTTJSON));
                    sensorInformation = serializer.ReadObject(stream) as MQTTJSON;
                    stream.Close();
                    // Parsed with the current culture and converted to UTC when the text carries a
                    // zone marker or offset.
                    var testDateTime = DateTime.Parse(sensorInformation.TestDateTime, CultureInfo.CurrentCulture, DateTimeStyles.AdjustToUniversal);

                    if (sensorInformation != null)
                    {
                        // The eight count fields fill Count positions 0 to 7 in the order listed.
                        // RH, Temperature and TestReference are carried over as given.
                        statusResult = new StatusResult()
                        {
                            TestNumber = sensorInformation.TestNumber,
                            TestDateTime = testDateTime,
                            Count = new int[]
                            {       sensorInformation.count4,
                                    sensorInformation.count6,
                                    sensorInformation.count14,
                                    sensorInformation.count21,
                                    sensorInformation.count25,
                                    sensorInformation.count38,
                                    sensorInformation.count50,
                                    sensorInformation.count70
                             },
                            RH = sensorInformation.RH,
                            Temperature = sensorInformation.Temperature,
                            GroupByAssociatedInformation = sensorInformation.TestReference
                        };
                        // Keeps the parsed wall-clock fields (converted to UTC where the text has a
                        // marker or offset) but marks them as UTC and drops fractions of a second;
                        // for example 10:15:30.750 becomes 10:15:30 UTC.
                        statusResult.TestDateTime = new DateTime(testDateTime.Year, testDateTime.Month, testDateTime.Day, testDateTime.Hour, testDateTime.Minute, testDateTime.Second, DateTimeKind.Utc);
                    }
                }

                if (statusResult != null)
                {
                    // The serial number becomes the ID, while the full topic is the hardware
                    // address. A sensor sending both formats would therefore be tracked under two
                    // different addresses.
                    var identifier = sensorInformation.SerialNumber.ToString();
                    var details = new StatusCollection()
                    {
                        HardwareAddress = topic,
                        Address = topic,
                        Identifier = identifier,
                        Results = new List<StatusResult>()
                    };

                    // Address is left unset here, unlike the comma-separated path.
                    var info = new FullDeviceInfo()
                    {
                        HardwareAddress = topic,
                        ID = identifier,
                        LastResultTime = statusResult.TestDateTime,
                        PercentageComplete = 100.0,
                        Counts = statusResult.Count
                    };

                    // RH and Temperature are copied only when the message supplied them.
                    if (statusResult.RH != null)
                    {
                        info.RH = statusResult.RH.Value;
                    }
                    if (statusResult.Temperature != null)
                    {
                        info.Temperature = statusResult.Temperature.Value;
                    }
                    details.Results.Add(statusResult);

                    var deviceInfo = new DeviceInformation
                    {
                        FullInfo = info,
                        PreviousResults = new List<StatusResult>()
                    };
                    // The same order as the comma-separated path: the device is registered, then
                    // its results are pushed, with the serial number as identifier.
                    DataModelLocator.ServiceStatusDataModel.Update(deviceInfo);
                    DataModelLocator.ServiceStatusDataModel.Update(details, identifier);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("MQTT JSON result error:" + ex.Message);
            }
        }

        /// <summary>
        /// Only the first call creates the instance.
        /// </summary>
        public static void CreateInstance(MQTTStatusClientConfiguration configuration)
        {
            if (Instance == null)
            {
                Instance = new MQTTCommsController(configuration);
            }
        }
    }
}
