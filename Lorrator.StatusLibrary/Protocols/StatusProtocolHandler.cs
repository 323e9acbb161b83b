using System;
using System.Xml.Serialization;
using Lorrator.StatusLibrary.DataEntities;
using TP.Library.Helpers;
using TP.Library.ProtocolHandlers;

namespace Lorrator.StatusLibrary.Protocols
{
	/// <summary>
	/// Frames are a length prefix, then the class name, then its XML; the 5 passed to the base is
	/// kept as given.
	/// </summary>
	public class StatusProtocolHandler : ASCIILengthPlusClassNamePrefixXMLProtocolHandler
	{
		public StatusProtocolHandler()
			: base(5)
		{
		}

		/// <summary>
		/// Called by the socket after receiving some data.
		/// </summary>
		/// <param name="bytesReceived">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <param name="socket">
		/// A <see cref="IProtocolHandlerReceive"/>
		/// </param>
		/// <param name="socketState">
		/// Object holding state of the socket
		/// </param>
		/// <param name="callback">
		/// A <see cref="AsyncCallback"/> to be called once data is received
		/// </param>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public override bool ReceiveComplete(int bytesReceived, IProtocolHandlerReceive socket, AsyncCallback callback, object socketState)
		{
			// Only a complete frame is turned into an object; a partial one is left for the base
			// to keep gathering.
			bool complete = base.ReceiveComplete(bytesReceived, socket, callback, socketState);

			if(complete && ReceivedData is string)
			{
				// A frame that fails to parse leaves ReceivedData as the raw string, so callers
				// must check its type.
				try
				{
					string rx = ReceivedData as string;
					ReceivedData = GenerateClass(rx);
				}
				catch(Exception)
				{
				}
			}

			return complete;
		}

		/// <summary>
		/// Splits "ClassName&lt;xml..." at the first '&lt;' and deserialises the XML as the named
		/// type.
		/// </summary>
		internal object GenerateClass(string xmlText)
		{
			// With no '<' the index is -1 and Substring throws, which the caller swallows.
			int index = xmlText.IndexOf('<');
			string className = xmlText.Substring(0, index);
			object anObject = null;
			string xml = xmlText.Substring(index);
			Type type;

			switch(className)
			{
				case "DeviceInformation":
					type = typeof(DeviceInformation);
					anObject = XmlHelper.FromString(xml, type);
					break;
				case "StatusCollection":
					type = typeof(StatusCollection);
					anObject = XmlHelper.FromString(xml, type);
					break;
				case "MessageServiceStatus":
					type = typeof(MessageServiceStatus);
					anObject = XmlHelper.FromString(xml, type);
					break;
				case "MessageClientStatus":
					type = typeof(MessageClientStatus);
					anObject = XmlHelper.FromString(xml, type);
					break;
				// Only these four names are accepted; a new message type needs a case here.
				default:
					throw new NotSupportedException(className);
			}

			return anObject;
		}
	}
}
