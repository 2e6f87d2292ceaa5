/*
 * A docking pane that takes its style from the resource keyed by the RadPaneExtended type and,
 * after the base selection handling, raises PaneDisplayChanged with the new selection value, but
 * only when it differs from the old one.
 */
using ZensaLix.Command.UI.Theme.Controls;
using System.Windows;
using Telerik.Windows.Controls;

namespace Spotlight.Wpf
{
	public class ApplicationRadPane : RadPaneExtended
	{
		public delegate void PaneDisplayChangedEventDelegate(RadPane sender, bool bShow);

		public const string ClassName = "ApplicationRadPane";

		public event PaneDisplayChangedEventDelegate PaneDisplayChanged;

		public ApplicationRadPane()
		{
			SetResourceReference(FrameworkElement.StyleProperty, typeof(RadPaneExtended));
		}

		protected override void OnIsSelectedChanged(bool oldValue, bool newValue)
		{
			base.OnIsSelectedChanged(oldValue, newValue);
			if (PaneDisplayChanged != null && oldValue != newValue)
			{
				PaneDisplayChanged(this, newValue);
			}
		}
	}
}
