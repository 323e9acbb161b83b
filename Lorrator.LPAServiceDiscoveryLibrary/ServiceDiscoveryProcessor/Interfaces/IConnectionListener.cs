namespace Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces
{
    public enum ServerConnectionState
    {
        DisconnectFromMQTT,
        ConnectedToMQTT,
        ServerOK,
        ServerOff,
        ServerFault,
        Discovered,
        Connected,
        HardwareReceiving,
        HardwareOK,
        HardwareStopped
    }

    /// <summary>
    /// Told the discovered service name, the state of the connection to it and whether its message
    /// service is connected.
    /// </summary>
    public interface IConnectionListener
    {
        void DiscoveredServiceName(string server);

        void ConnectedToService(ServerConnectionState state);

        void ConnectedToMessageService(bool connected);
    }
}
