// Stand-in for Telerik UI for WPF (not served by any registry here): a plain set of WPF controls with
// the names, properties and events that the client and its XAML use. It has no docking engine: panes,
// groups and split containers are plain item and content controls, and layouts are not serialized.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows;
using Telerik.Windows.Controls.Docking;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.DragDrop")]

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
    }
}

namespace Telerik.Windows.Controls
{
    public class RadDocking : ItemsControl
    {
        public static readonly DependencyProperty SerializationTagProperty =
            DependencyProperty.RegisterAttached("SerializationTag", typeof(string), typeof(RadDocking));

        public static string GetSerializationTag(DependencyObject element) => (string)element.GetValue(SerializationTagProperty);

        public static void SetSerializationTag(DependencyObject element, string value) => element.SetValue(SerializationTagProperty, value);

        public object DocumentHost { get; set; }

        public IEnumerable<RadPane> Panes => this.ChildrenOfType<RadPane>();

        /// <summary>
        /// This stub never raises any of these events, so handlers attached to them never run; in
        /// Telerik, docking actions raise them.
        /// </summary>
        public event EventHandler<LayoutSerializationEventArgs> ElementLoaded;
        public event EventHandler<LayoutSerializationCustomLoadingEventArgs> CustomElementLoading;
        public event EventHandler<PreviewShowCompassEventArgs> PreviewShowCompass;
        public event EventHandler<RadRoutedEventArgs> PaneStateChange;
        public event EventHandler<StateChangeEventArgs> Close;
        public event EventHandler<StateChangeEventArgs> PreviewClose;
        public event EventHandler<ActivePangeChangedEventArgs> ActivePaneChanged;

        /// <summary>
        /// This does nothing in the stub, so nothing is written to the stream; Telerik's RadDocking
        /// writes the docking layout to it as XML.
        /// </summary>
        public void SaveLayout(Stream destination)
        {
        }

        /// <summary>
        /// This ignores the stream in the stub; Telerik reads a saved layout and rebuilds the panes
        /// from it, raising ElementLoaded as it goes.
        /// </summary>
        public void LoadLayout(Stream source)
        {
        }
    }

    public class RadSplitContainer : ItemsControl
    {
        public DockState InitialPosition { get; set; }
    }

    public class RadPaneGroup : ItemsControl, ISplitItem
    {
        public IEnumerable<RadPane> UnpinnedPanes => Items.OfType<RadPane>().Where(p => !p.IsPinned).ToList();

        public bool IsInToolWindow => false;

        public event EventHandler<RadSelectionChangedEventArgs> PreviewSelectionChanged;

        public void RemovePane(RadPane pane) => Items.Remove(pane);

        public void UnselectAll()
        {
            foreach (RadPane pane in Items.OfType<RadPane>())
            {
                pane.IsSelected = false;
            }
        }
    }

    public class RadPane : HeaderedContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(RadPane));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(RadPane),
            new PropertyMetadata(false, (d, e) => ((RadPane)d).OnIsSelectedChanged((bool)e.OldValue, (bool)e.NewValue)));

        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

        public bool CanUserClose { get; set; } = true;
        public bool CanUserPin { get; set; } = true;
        public bool CanFloat { get; set; } = true;
        public bool CanDockInDocumentHost { get; set; } = true;
        public Visibility PaneHeaderVisibility { get; set; }
        public bool IsPinned { get; set; } = true;
        /// <summary>
        /// This is fixed at false in the stub; in Telerik it is true for a pane shown in a floating
        /// tool window.
        /// </summary>
        public bool IsFloating => false;

        public RadPaneGroup PaneGroup => Parent as RadPaneGroup;

        protected virtual void OnIsSelectedChanged(bool oldValue, bool newValue)
        {
        }

        public void RemoveFromParent() => (Parent as ItemsControl)?.Items.Remove(this);
    }

    public class RadComboBoxItem : ListBoxItem
    {
    }

    public class RadDropDownButton : Button
    {
    }

    public class RadSelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public class WindowClosedEventArgs : EventArgs
    {
    }

    public class LayoutSerializationEventArgs : EventArgs
    {
        public DependencyObject AffectedElement { get; set; }
        public string AffectedElementSerializationTag { get; set; }
    }

    public class LayoutSerializationCustomLoadingEventArgs : EventArgs
    {
        public string CustomElementTypeName { get; set; }

        public void SetAffectedElement(DependencyObject element)
        {
        }
    }

    public static class ParentOfTypeExtensions
    {
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            for (DependencyObject parent = GetParent(element); parent != null; parent = GetParent(parent))
            {
                if (parent is T found)
                {
                    return found;
                }
            }

            return null;
        }

        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            foreach (object child in LogicalTreeHelper.GetChildren(element))
            {
                if (child is T found)
                {
                    yield return found;
                }

                if (child is DependencyObject node)
                {
                    foreach (T descendant in node.ChildrenOfType<T>())
                    {
                        yield return descendant;
                    }
                }
            }
        }

        private static DependencyObject GetParent(DependencyObject element) =>
            LogicalTreeHelper.GetParent(element) ?? (element is Visual ? VisualTreeHelper.GetParent(element) : null);
    }
}

namespace Telerik.Windows.Controls.Docking
{
    public enum DockState
    {
        DockedLeft,
        DockedBottom
    }

    public enum DockPosition
    {
        Center,
        Left,
        Top,
        Right,
        Bottom
    }

    public interface ISplitItem
    {
    }

    public class ToolWindow : Window
    {
    }

    public static class DockingLogicalTreeHelper
    {
        public static ToolWindow GetParentToolWindow(DependencyObject element) => element.ParentOfType<ToolWindow>();

        public static ToolWindow GetParentToolWindow(ISplitItem item) => GetParentToolWindow(item as DependencyObject);
    }

    public class Compass
    {
        public bool IsCenterIndicatorVisible { get; set; }
        public bool IsLeftIndicatorVisible { get; set; }
        public bool IsTopIndicatorVisible { get; set; }
        public bool IsRightIndicatorVisible { get; set; }
        public bool IsBottomIndicatorVisible { get; set; }
    }

    public class PreviewShowCompassEventArgs : EventArgs
    {
        public object DraggedElement { get; set; }
        public RadPaneGroup TargetGroup { get; set; }
        public Compass Compass { get; } = new Compass();
        public bool Canceled { get; set; }
    }

    public class StateChangeEventArgs : RadRoutedEventArgs
    {
        public IEnumerable<RadPane> Panes { get; set; }
    }

    public class ActivePangeChangedEventArgs : EventArgs
    {
        public RadPane OldPane { get; set; }
        public RadPane NewPane { get; set; }
    }
}

namespace Telerik.Windows.DragDrop
{
    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public class DragEventArgs : RoutedEventArgs
    {
        public IDataObject Data { get; set; }
        public DragDropEffects Effects { get; set; }
    }

    public static class DragDropManager
    {
        public static readonly DependencyProperty AllowDropProperty =
            DependencyProperty.RegisterAttached("AllowDrop", typeof(bool), typeof(DragDropManager));

        public static void SetAllowDrop(DependencyObject element, bool value) => element.SetValue(AllowDropProperty, value);

        /// <summary>
        /// This registers nothing in the stub, so the handler is never called; Telerik's
        /// DragDropManager attaches it to the element.
        /// </summary>
        public static void AddDragOverHandler(UIElement element, DragEventHandler handler)
        {
        }

        /// <summary>
        /// This likewise ignores the handler and handledEventsToo, so no drop reaches the client.
        /// </summary>
        public static void AddDropHandler(UIElement element, DragEventHandler handler, bool handledEventsToo)
        {
        }
    }

    public static class DragDropPayloadManager
    {
        public static object GetDataFromObject(object data, string format) => (data as IDataObject)?.GetData(format);
    }
}
