/*
 * Stand-in for Telerik UI for WPF, which is not served: the controls and members that the licence
 * manager uses, mapped onto the Telerik XAML namespace and built on the plain WPF controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows
{
    /// <summary>
    /// Event data of a RadMenuItem click
    /// </summary>
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadMenu : Menu
    {
    }

    /// <summary>
    /// Menu item whose Click hands its handlers a RadRoutedEventArgs
    /// </summary>
    public class RadMenuItem : MenuItem
    {
        public new event EventHandler<RadRoutedEventArgs> Click;

        protected override void OnClick()
        {
            base.OnClick();
            Click?.Invoke(this, new RadRoutedEventArgs(MenuItem.ClickEvent, this));
        }
    }

    public class RadProgressBar : ProgressBar
    {
    }

    /// <summary>
    /// Dialog window whose Header is its title
    /// </summary>
    public class RadWindow : Window
    {
        public string Header
        {
            get { return Title; }
            set { Title = value; }
        }
    }

    public class MetroTheme
    {
    }

    /// <summary>
    /// Keeps the theme set on an element
    /// </summary>
    public static class StyleManager
    {
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.RegisterAttached("Theme", typeof(MetroTheme), typeof(StyleManager));

        public static void SetTheme(DependencyObject element, MetroTheme theme)
        {
            element.SetValue(ThemeProperty, theme);
        }
    }
}
