// Stand-in for the maker's Command.UI.Art assembly (not available here): the busy spinner that the
// client's layout shows over everything while it waits.
using System.Windows;
using System.Windows.Controls;

namespace ZensaLix.Command.UI.Art.Components
{
    public class ModalBusySpinner : Control
    {
        public bool IsBusy
        {
            get => Visibility == Visibility.Visible;
            set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
