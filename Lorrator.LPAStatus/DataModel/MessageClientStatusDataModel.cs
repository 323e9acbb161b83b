/*
 * Keeps the last reported message client connection state and forwards client status to the status
 * view model.
 */
using Lorrator.LPAStatus.ViewModel;
using Lorrator.StatusLibrary.DataEntities;

namespace Lorrator.LPAStatus.DataModel
{
    public class MessageClientStatusDataModel
    {
        internal MessageClientStatus.MessageConnectionState MessageConnection { get; private set; }

        internal void MessageClient(MessageClientStatus.MessageConnectionState state)
        {
            // A state is stored only when it differs from the current one.
            if (MessageConnection != state)
            {
                MessageConnection = state;
            }
        }

        internal void Update(MessageClientStatus messageClientStatus)
        {
            var viewmodel = RetrieveViewModel.GetStatusViewModel();
            // The update is dropped when no StatusViewModel is available.
            viewmodel?.UpdateMessageClientStatus(messageClientStatus);
        }
    }
}
