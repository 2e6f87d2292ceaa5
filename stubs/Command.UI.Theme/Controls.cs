// Stand-in for the maker's Command.UI.Theme assembly (not available here): the themed window, pane,
// pane group, icon and logo types that the client uses, as plain WPF and Telerik stand-in types.
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace ZensaLix.Command.UI.Theme.Controls
{
    public class WindowBorderless : Window
    {
    }

    public class RadPaneExtended : RadPane
    {
    }

    public class RadPaneGroupExtended : RadPaneGroup
    {
    }
}

namespace ZensaLix.Command.UI.Theme.Icons
{
    public class Icon : ContentControl
    {
        public bool IsInMenu { get; set; }
    }
}

namespace ZensaLix.Command.UI.Theme.Logos
{
    public class LogoMNCommand : ContentControl
    {
    }
}
