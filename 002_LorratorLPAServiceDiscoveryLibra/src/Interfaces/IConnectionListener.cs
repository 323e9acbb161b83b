namespace Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces
{
    public enum ServerConnectionState
    {
        DisconnectFromMQTT,
        ConnectedToMQTT
        , ServerOK
        ,ServerOff
         , ServerFault
    }

    /// <summary>
    /// Told the discovered service name; the state and message-service members have no caller in
    /// these files.
    /// </summary>
    public interface IConnectionListener
    {
        void DiscoveredServiceName(string server);

        void ConnectedToService(ServerConnectionState state);

        void ConnectedToMessageService(bool connected);
    }
}
