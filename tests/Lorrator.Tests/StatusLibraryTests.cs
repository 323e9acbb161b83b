/*
 * Checks the status receive path and the alarm text helpers. Frames built by StatusService.Frame
 * are passed to a StatusProtocolHandler through Feed, which wraps the bytes as a single socket
 * receive. ReceiveComplete returns false until a whole frame has arrived. It then exposes the
 * decoded object, or the raw body text, as ReceivedData. The last test checks the text forms of
 * each HardwareAlarm.AlarmType in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Lorrator.StatusLibrary;
using Lorrator.StatusLibrary.DataEntities;
using Lorrator.StatusLibrary.Helpers;
using Lorrator.StatusLibrary.Protocols;
using TP.Library.ProtocolHandlers;
using Xunit;

namespace Lorrator.Tests
{
    public class StatusLibraryTests
    {
        // What a socket hands the handler: the bytes of one receive.
        private class Receive : IProtocolHandlerReceive
        {
            public byte[] ReceiveBuffer { get; set; }

            /// <summary>
            /// No endpoint is given, so decoding has to work without one.
            /// </summary>
            public EndPoint RemoteEndPoint => null;
        }

        private static bool Feed(StatusProtocolHandler handler, byte[] bytes)
        {
            // The byte count passed is the whole array, so each call delivers the full buffer; the
            // two trailing arguments are left null.
            return handler.ReceiveComplete(bytes.Length, new Receive { ReceiveBuffer = bytes }, null, null);
        }

        [Fact]
        public void AFrameInTwoPiecesBecomesAStatusCollection()
        {
            var sent = new StatusCollection
            {
                HardwareAddress = "AA:01",
                Results = new List<StatusResult> { new StatusResult { TestNumber = 3, TestDateTime = new DateTime(2026, 12, 14, 10, 0, 0), Count = new[] { 1, 2, 3, 4, 5, 6, 7, 8 }, RH = 40.5 } }
            };
            byte[] frame = StatusService.StatusService.Frame(sent);
            var handler = new StatusProtocolHandler();

            // Twenty bytes fall short of the whole frame, so the handler must hold them and report
            // nothing yet; the remaining bytes complete it.
            Assert.False(Feed(handler, frame.Take(20).ToArray()));
            Assert.True(Feed(handler, frame.Skip(20).ToArray()));

            var received = Assert.IsType<StatusCollection>(handler.ReceivedData);
            Assert.Equal("AA:01", received.HardwareAddress);
            StatusResult result = Assert.Single(received.Results);
            // RH is read through .Value, so the decoded nullable RH must come back set.
            Assert.Equal((3, sent.Results[0].TestDateTime, 40.5), (result.TestNumber, result.TestDateTime, result.RH.Value));
            Assert.Equal(sent.Results[0].Count, result.Count);
        }

        [Fact]
        public void EachKnownClassComesOutAsItself()
        {
            object[] messages =
            {
                new DeviceInformation { FullInfo = new FullDeviceInfo { HardwareAddress = "AA:02", ID = "Dev2" } },
                new MessageServiceStatus { State = MessageServiceStatus.MessageConnectionState.OK },
                new MessageClientStatus { State = MessageClientStatus.MessageConnectionState.Faulty }
            };
            var handler = new StatusProtocolHandler();

            // One handler decodes every message in turn, so nothing from a finished frame may
            // carry into the next.
            foreach (object message in messages)
            {
                Assert.True(Feed(handler, StatusService.StatusService.Frame(message)));
                Assert.IsType(message.GetType(), handler.ReceivedData);
            }
            // The enum value inside the body survives as well, not just the type.
            Assert.Equal(MessageClientStatus.MessageConnectionState.Faulty, ((MessageClientStatus)handler.ReceivedData).State);
        }

        [Theory]
        [InlineData("StatusAddressChangeRequest<StatusAddressChangeRequest />")]
        [InlineData("StatusCollection<StatusCollection><Results>")]
        [InlineData("no xml")]
        public void AnUnknownClassOrBadXmlStaysRawText(string body)
        {
            var handler = new StatusProtocolHandler();

            // The frame is a five-digit, zero-padded body length followed by the body, so "no xml"
            // (6 characters) goes out as "00006no xml". The body is a class name followed by its
            // XML. A class the handler does not map, unclosed XML, or no XML at all leaves the
            // body as a plain string.
            Assert.True(Feed(handler, Encoding.ASCII.GetBytes(body.Length.ToString("D5") + body)));

            Assert.Equal(body, handler.ReceivedData);
        }

        [Fact]
        public void AlarmLevelsGoToTextAndBack()
        {
            foreach (HardwareAlarm.AlarmType alarm in Enum.GetValues<HardwareAlarm.AlarmType>())
            {
                // Every enum value must survive the trip through the Unavailable-aware text.
                Assert.Equal(alarm, AlarmTypeHelper.FromTextUnavailable(AlarmTypeHelper.ToTextUnavailable(alarm)));
            }
            // Plain ToText gives these strings in ascending enum value order, with the fourth
            // value mapping to an empty string.
            Assert.Equal(new[] { "OK", "Warning", "Alarm", "" }, Enum.GetValues<HardwareAlarm.AlarmType>().Select(AlarmTypeHelper.ToText));
            Assert.Equal("Unavailable", AlarmTypeHelper.ToTextUnavailable(HardwareAlarm.AlarmType.Unknown));
            // Plain FromText maps both "Unavailable" and null to High, unlike the round trip
            // through FromTextUnavailable above.
            Assert.Equal(HardwareAlarm.AlarmType.High, AlarmTypeHelper.FromText("Unavailable"));
            Assert.Equal(HardwareAlarm.AlarmType.High, AlarmTypeHelper.FromText(null));
        }
    }
}
