/*
 * Keeps the last reported message service connection state and forwards service status to the
 * status view model.
 */
using Lorrator.LPAStatus.ViewModel;
using Lorrator.StatusLibrary.DataEntities;

namespace Lorrator.LPAStatus.DataModel
{
    public class MessageServiceStatusDataModel
    {
        internal MessageServiceStatus.MessageConnectionState MessageConnection { get; private set; }

        internal void MessageService(MessageServiceStatus.MessageConnectionState state)
        {
            // A state is stored only when it differs from the current one.
            if (MessageConnection != state)
            {
                MessageConnection = state;
            }
        }

        internal void Update(MessageServiceStatus messageServiceStatus)
        {
            var viewmodel = RetrieveViewModel.GetStatusViewModel();
            // The update is dropped when no StatusViewModel is available.
            viewmodel?.UpdateMessageServiceStatus(messageServiceStatus);
        }
    }
}
