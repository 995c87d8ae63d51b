// Stand-in for Microsoft.Phone (pages, frame and navigation, the toolkit's ListPicker and
// TiltEffect, the map control, the application service, tasks and the marketplace licence).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Device.Location;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using PhoneHost;

namespace System.Windows.Navigation
{
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationEventArgs : EventArgs
    {
        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public Exception Exception { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationFailedEventArgs(Uri uri, Exception exception) { Uri = uri; Exception = exception; }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }
        public bool Navigate(Uri source) { return frame.Navigate(source); }
        public void GoBack() { frame.GoBack(); }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }
    public enum PageOrientation { None, Portrait, Landscape }

    public class PhoneApplicationPage : Page
    {
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public PageOrientation Orientation { get; set; }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }
        internal void BackKeyPress(CancelEventArgs e) { OnBackKeyPress(e); }
    }

    /// <summary>
    /// Navigate creates the page of the XAML's x:Class and shows it through the dispatcher, calling
    /// OnNavigatedTo and raising Navigated; GoBack shows the previous page again.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();
        private readonly NavigationService navigationService;
        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public PhoneApplicationFrame() { navigationService = new NavigationService(this); }

        public bool CanGoBack { get { return backStack.Count > 0; } }

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() =>
            {
                PhoneApplicationPage page;
                try
                {
                    page = (PhoneApplicationPage)Activator.CreateInstance(XamlLoader.ClassOf(source));
                }
                catch (Exception ex)
                {
                    Exception cause = ex.InnerException ?? ex;
                    if (NavigationFailed != null) NavigationFailed(this, new NavigationFailedEventArgs(source, cause));
                    // The failure is rethrown even when a handler is attached; on the phone,
                    // NavigationFailedEventArgs carries a Handled flag that stops the error from
                    // going further.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(cause).Throw();
                    return;
                }
                // No OnNavigatedFrom is called on the page being left and no Navigating event is
                // raised, unlike the phone's frame.
                if (Content != null) backStack.Push((PhoneApplicationPage)Content);
                Show(page, source);
            });
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("No page to go back to.");
            // The restored page gets a null Uri in its NavigationEventArgs, where the phone passes
            // that page's own Uri.
            Dispatcher.BeginInvoke(() => Show(backStack.Pop(), null));
        }

        private void Show(PhoneApplicationPage page, Uri source)
        {
            NavigationEventArgs args = new NavigationEventArgs(page, source);
            page.NavigationService = navigationService;
            Content = page;
            page.NavigatedTo(args);
            if (Navigated != null) Navigated(this, args);
        }
    }

    /// <summary>The toolkit's list picker; the person picks an item by its index.</summary>
    public class ListPicker : Control
    {
        /// <summary>
        /// Any index is accepted here, including -1 or one past the end, and the index stays -1
        /// when ItemsSource is set; the toolkit's ListPicker selects the first item once it has
        /// items and throws for an index that is not valid.
        /// </summary>
        private int selectedIndex = -1;
        public IEnumerable ItemsSource { get; set; }
        public event SelectionChangedEventHandler SelectionChanged;

        public object SelectedItem
        {
            get { return selectedIndex < 0 || ItemsSource == null ? null : ItemsSource.Cast<object>().ElementAtOrDefault(selectedIndex); }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (selectedIndex == value) return;
                selectedIndex = value;
                if (SelectionChanged != null) SelectionChanged(this, new SelectionChangedEventArgs());
            }
        }
    }

    public static class TiltEffect
    {
        public static readonly DependencyProperty IsTiltEnabledProperty = DependencyProperty.RegisterAttached("IsTiltEnabled", typeof(bool), typeof(TiltEffect), null);
        public static void SetIsTiltEnabled(DependencyObject source, bool value) { source.SetValue(IsTiltEnabledProperty, value); }
    }
}

namespace Microsoft.Phone.Controls.Maps
{
    public class MapMode { }

    public class AerialMode : MapMode
    {
        public AerialMode(bool labels) { }
    }

    public class RoadMode : MapMode { }

    public class LocationCollection : Collection<GeoCoordinate> { }

    public class MapPolyline : FrameworkElement
    {
        public LocationCollection Locations { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
    }

    public class Pushpin : ContentControl
    {
        public GeoCoordinate Location { get; set; }
    }

    /// <summary>The map: its mode, view and the layers on it; it draws nothing.</summary>
    [System.Windows.Markup.ContentProperty("Children")]
    public class Map : Control
    {
        public MapMode Mode { get; set; }
        public double ZoomLevel { get; set; }
        public GeoCoordinate Center { get; set; }
        public UIElementCollection Children { get; private set; }

        public Map()
        {
            Mode = new RoadMode();
            ZoomLevel = 1;
            Center = new GeoCoordinate(0, 0);
            Children = new UIElementCollection(this);
        }

        public void SetView(GeoCoordinate center, double zoomLevel)
        {
            Center = center;
            ZoomLevel = zoomLevel;
        }

        internal override IEnumerable<UIElement> VisualChildren { get { return Children; } }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }
    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }

    /// <summary>Raises the application's lifetime events when the host says so.</summary>
    public class PhoneApplicationService : IApplicationService
    {
        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public void StartService(ApplicationServiceContext context) { Current = this; }
        public void StopService() { }

        internal void RaiseLaunching() { if (Launching != null) Launching(this, new LaunchingEventArgs()); }
        internal void RaiseClosing() { if (Closing != null) Closing(this, new ClosingEventArgs()); }
        internal void RaiseActivated() { if (Activated != null) Activated(this, new ActivatedEventArgs()); }
        internal void RaiseDeactivated() { if (Deactivated != null) Deactivated(this, new DeactivatedEventArgs()); }
    }
}

namespace Microsoft.Phone.Tasks
{
    /// <summary>Prints the page the phone's browser would open.</summary>
    public class WebBrowserTask
    {
        public Uri Uri { get; set; }
        public void Show() { Console.WriteLine("[browser] " + Uri); }
    }

    /// <summary>Prints that the phone's store would open the app's page.</summary>
    public class MarketplaceDetailTask
    {
        public void Show() { Console.WriteLine("[store] the marketplace opens this app's page to buy it"); }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>The store's licence: this app is not bought, so it is always a trial.</summary>
    public class LicenseInformation
    {
        /// <summary>
        /// This is fixed at true, so code that asks IsTrial always gets the trial answer here; the
        /// store reports false once the app is bought.
        /// </summary>
        public bool IsTrial() { return true; }
    }
}
