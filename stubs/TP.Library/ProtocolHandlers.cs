// Stand-in for the TP library's protocol handlers (outside code, not served): called members only.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace TP.Library.ProtocolHandlers
{
    /// <summary>
    /// What a socket offers its protocol handler: the buffer it received into, and the sender.
    /// </summary>
    public interface IProtocolHandlerReceive
    {
        byte[] ReceiveBuffer { get; }

        EndPoint RemoteEndPoint { get; }
    }

    /// <summary>
    /// A socket hands each receive to ReceiveComplete, which returns true once ReceivedData holds
    /// a whole message.
    /// </summary>
    public abstract class ProtocolHandler
    {
        public object ReceivedData { get; set; }

        public abstract bool ReceiveComplete(int bytesReceived, IProtocolHandlerReceive socket, AsyncCallback callback, object socketState);
    }

    /// <summary>
    /// Frames of lengthDigits ASCII digits giving the byte length of the rest, then the class name
    /// and its XML. Pieces are gathered until a frame is whole; bytes after it start the next one,
    /// which a call with no new bytes returns.
    /// </summary>
    public class ASCIILengthPlusClassNamePrefixXMLProtocolHandler : ProtocolHandler
    {
        private readonly int lengthDigits;
        private readonly List<byte> pending = new List<byte>();

        public ASCIILengthPlusClassNamePrefixXMLProtocolHandler(int lengthDigits)
        {
            this.lengthDigits = lengthDigits;
        }

        public override bool ReceiveComplete(int bytesReceived, IProtocolHandlerReceive socket, AsyncCallback callback, object socketState)
        {
            pending.AddRange(new ArraySegment<byte>(socket.ReceiveBuffer, 0, bytesReceived));
            if (pending.Count < lengthDigits)
            {
                return false;
            }

            int length = int.Parse(Encoding.ASCII.GetString(pending.GetRange(0, lengthDigits).ToArray()));
            if (pending.Count < lengthDigits + length)
            {
                return false;
            }

            ReceivedData = Encoding.UTF8.GetString(pending.GetRange(lengthDigits, length).ToArray());
            pending.RemoveRange(0, lengthDigits + length);
            return true;
        }
    }
}
