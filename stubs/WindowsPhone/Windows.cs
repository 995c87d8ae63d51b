// Stand-in for the phone's Silverlight core (System.Windows): dependency properties, elements,
// the application, resources and message boxes, in their plainest working form.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using PhoneHost;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class PropertyMetadata
    {
        internal object DefaultValue;
        internal PropertyChangedCallback Callback;
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { Callback = propertyChangedCallback; }
    }

    public class DependencyProperty
    {
        internal Type PropertyType;
        internal PropertyMetadata Metadata;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            // The name and owner type are neither kept nor checked; each call gives a new,
            // separate property object.
            return new DependencyProperty { PropertyType = propertyType, Metadata = typeMetadata };
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Register(name, propertyType, ownerType, defaultMetadata);
        }

        internal object DefaultValue
        {
            get
            {
                if (Metadata != null && Metadata.DefaultValue != null) return Metadata.DefaultValue;
                return PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null;
            }
        }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public object NewValue { get; private set; }
        /// <summary>
        /// These args carry only the new value; Silverlight's also give OldValue and the Property
        /// that changed.
        /// </summary>
        internal DependencyPropertyChangedEventArgs(object newValue) { NewValue = newValue; }
    }

    /// <summary>A value store: SetValue with an equal value does nothing, else it stores and calls back.</summary>
    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        internal event Action<DependencyProperty> PropertyValueChanged;

        public Dispatcher Dispatcher { get { return Deployment.Current.Dispatcher; } }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            // Only a locally set value or the default is returned; bindings, styles, animations
            // and values inherited from parent elements take no part, unlike in Silverlight.
            return values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            if (Equals(old, value)) return;
            values[dp] = value;
            if (dp.Metadata != null && dp.Metadata.Callback != null)
                dp.Metadata.Callback(this, new DependencyPropertyChangedEventArgs(value));
            if (PropertyValueChanged != null) PropertyValueChanged(dp);
        }
    }

    public enum Visibility { Visible, Collapsed }
    public enum GridUnitType { Auto, Pixel, Star }

    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Point(double x, double y) : this() { X = x; Y = y; }
    }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;
        public Thickness(double uniformLength) { Left = Top = Right = Bottom = uniformLength; }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public struct GridLength
    {
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) : this() { Value = value; GridUnitType = type; }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
    }

    public struct Duration
    {
        public TimeSpan TimeSpan { get; private set; }
        public Duration(TimeSpan timeSpan) : this() { TimeSpan = timeSpan; }
    }

    public class PropertyPath
    {
        public string Path { get; private set; }
        /// <summary>
        /// The path parameters are dropped, so indexed parts of a path such as "(0).(1)" are never
        /// resolved against them as Silverlight would.
        /// </summary>
        public PropertyPath(string path, params object[] pathParameters) { Path = path; }
    }

    public class RoutedEventArgs : EventArgs { }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
    }

    /// <summary>
    /// Keyed resources; a key the dictionary does not hold is answered by its fallback (the
    /// application's resources, then the theme's).
    /// </summary>
    public class ResourceDictionary
    {
        private readonly Dictionary<object, object> items = new Dictionary<object, object>();
        internal Func<object, object> Fallback;

        public object this[object key]
        {
            get
            {
                object value;
                if (items.TryGetValue(key, out value)) return value;
                return Fallback != null ? Fallback(key) : null;
            }
            set { items[key] = value; }
        }

        public void Add(object key, object value) { items.Add(key, value); }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; }
        public Projection Projection { get; set; }
        public CacheMode CacheMode { get; set; }
        internal DependencyObject VisualParent;
        internal bool InTemplate;

        public UIElement() { Opacity = 1.0; }

        public event Input.MouseEventHandler MouseMove;
        public event EventHandler<Input.ManipulationCompletedEventArgs> ManipulationCompleted;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        internal bool HasMouseMove { get { return MouseMove != null; } }
        internal void RaiseMouseMove() { if (MouseMove != null) MouseMove(this, new Input.MouseEventArgs()); }
        internal void RaiseManipulationCompleted(Point translation)
        {
            if (ManipulationCompleted != null) ManipulationCompleted(this, new Input.ManipulationCompletedEventArgs(translation));
        }
        internal void RaiseFocus(bool got)
        {
            RoutedEventHandler handler = got ? GotFocus : LostFocus;
            if (handler != null) handler(this, new RoutedEventArgs());
        }

        /// <summary>The elements this one shows, for the host's layout pass and screen.</summary>
        internal virtual IEnumerable<UIElement> VisualChildren { get { yield break; } }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;
        private ResourceDictionary resources;
        internal Dictionary<string, object> NameScope;
        internal List<Action<object>> DataContextBindings;

        public double Width { get; set; }
        public double Height { get; set; }
        public string Name { get; set; }
        public Thickness Margin { get; set; }
        public object Tag { get; set; }
        public DependencyObject Parent { get { return VisualParent; } }

        public FrameworkElement() { Width = double.NaN; Height = double.NaN; }

        public object DataContext
        {
            // The getter gives only this element's own value; in Silverlight an unset DataContext
            // is inherited from the parent element.
            get { return dataContext; }
            set
            {
                dataContext = value;
                if (DataContextBindings != null) DataContextBindings.ForEach(bind => bind(value));
            }
        }

        public ResourceDictionary Resources
        {
            get
            {
                if (resources == null)
                    resources = new ResourceDictionary { Fallback = key => Application.Current == null ? Theme.Resources[key] : Application.Current.Resources[key] };
                return resources;
            }
            set { resources = value; }
        }

        /// <summary>Looks the name up in the name scope of the nearest loaded XAML root.</summary>
        public object FindName(string name)
        {
            for (DependencyObject element = this; element != null; element = (element as UIElement) != null ? ((UIElement)element).VisualParent : null)
            {
                FrameworkElement fe = element as FrameworkElement;
                object found;
                if (fe != null && fe.NameScope != null && fe.NameScope.TryGetValue(name, out found)) return found;
            }
            return null;
        }

        public virtual void OnApplyTemplate() { }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
    }

    public class ApplicationServiceContext { }

    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);
        void StopService();
    }

    public class Application
    {
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; private set; }
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; private set; }
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary { Fallback = key => Theme.Resources[key] };
            ApplicationLifetimeObjects = new List<object>();
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>Gives the exception to the app's handler; true when the app handled it.</summary>
        internal bool RaiseUnhandledException(Exception ex)
        {
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            if (UnhandledException != null) UnhandledException(this, args);
            return args.Handled;
        }
    }

    public class Deployment
    {
        private static readonly Deployment current = new Deployment();
        private readonly Dispatcher dispatcher = new Dispatcher();
        public static Deployment Current { get { return current; } }
        public Dispatcher Dispatcher { get { return dispatcher; } }
    }

    /// <summary>The dark theme's resources that the app reads.</summary>
    internal static class Theme
    {
        internal static readonly ResourceDictionary Resources = new ResourceDictionary();
        static Theme()
        {
            // Only this one theme key is held; other phone theme keys, such as PhoneAccentBrush,
            // are not found here, though the phone's theme defines them.
            Resources.Add("PhoneBackgroundColor", Color.FromArgb(255, 0, 0, 0));
        }
    }

    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None, OK, Cancel }

    /// <summary>Prints the message; with OKCancel the person answers `ok` or `cancel` on the console.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("[message] " + (caption.Length > 0 ? caption + ": " : "") + messageBoxText);
            if (button == MessageBoxButton.OK) return MessageBoxResult.OK;
            Console.WriteLine("[answer ok or cancel]");
            return ConsoleHost.ReadAnswer(line => line == "ok" || line == "cancel") == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public string Name { get; private set; }
        public ContentPropertyAttribute(string name) { Name = name; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
    }
}

namespace System.Windows.Threading
{
    /// <summary>Queues work for the one UI thread, which the host runs.</summary>
    public class Dispatcher
    {
        private readonly System.Collections.Concurrent.BlockingCollection<Action> queue = new System.Collections.Concurrent.BlockingCollection<Action>();
        public void BeginInvoke(Action a) { queue.Add(a); }
        public void BeginInvoke(Delegate d, params object[] args) { queue.Add(() => d.DynamicInvoke(args)); }

        /// <summary>Runs the queued work until it is done, or until the time is up.</summary>
        internal void Run(TimeSpan time)
        {
            DateTime until = DateTime.Now + time;
            Action work;
            do
            {
                TimeSpan left = until - DateTime.Now;
                if (!queue.TryTake(out work, left > TimeSpan.Zero ? left : TimeSpan.Zero)) work = null;
                if (work != null) Invoke(work);
            }
            while (work != null || DateTime.Now < until);
        }

        private static void Invoke(Action work)
        {
            try
            {
                work();
            }
            catch (Exception ex)
            {
                Exception inner = ex is Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                if (Application.Current == null || !Application.Current.RaiseUnhandledException(inner))
                    Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(inner).Throw();
            }
        }
    }

    /// <summary>
    /// Send is not overridden, so the base class runs the callback at once on the calling thread;
    /// Silverlight's dispatcher context runs it on the UI thread.
    /// </summary>
    internal class DispatcherSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) { Deployment.Current.Dispatcher.BeginInvoke(() => d(state)); }
        public override SynchronizationContext CreateCopy() { return this; }
    }

    public class DispatcherTimer
    {
        private Timer timer;
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get { return timer != null; } }
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            // System.Threading.Timer treats a zero period as firing once, so an Interval of zero
            // ticks a single time here, while a DispatcherTimer keeps ticking. Ticks are queued
            // from a pool thread, so several can wait in the dispatcher's queue while it is busy.
            timer = new Timer(state => Deployment.Current.Dispatcher.BeginInvoke(() => { if (Tick != null && timer != null) Tick(this, EventArgs.Empty); }), null, Interval, Interval);
        }

        public void Stop()
        {
            if (timer != null) timer.Dispose();
            timer = null;
        }
    }
}
