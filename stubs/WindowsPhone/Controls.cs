// Stand-in for the phone's Silverlight controls (System.Windows.Controls, System.Windows.Shapes):
// they hold their values and raise their events; the console host drives them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using PhoneHost;

namespace System.Windows.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public class TextChangedEventArgs : RoutedEventArgs { }

    /// <summary>Children of a panel; each added element gets the panel as its parent.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement owner;
        internal UIElementCollection(UIElement owner) { this.owner = owner; }
        /// <summary>
        /// An element that already has a parent is simply moved to this panel here, while
        /// Silverlight throws when an element is added as the child of a second parent.
        /// </summary>
        protected override void InsertItem(int index, UIElement item) { item.VisualParent = owner; base.InsertItem(index, item); }
        protected override void SetItem(int index, UIElement item) { item.VisualParent = owner; base.SetItem(index, item); }
    }

    public class Control : FrameworkElement
    {
        private bool templateApplied;
        internal UIElement TemplateRoot;
        internal Dictionary<string, object> TemplateNames = new Dictionary<string, object>();

        public Brush Background { get; set; }
        public bool IsEnabled { get; set; }
        protected object DefaultStyleKey { get; set; }

        public Control() { IsEnabled = true; }

        protected DependencyObject GetTemplateChild(string childName)
        {
            object child;
            return TemplateNames.TryGetValue(childName, out child) ? child as DependencyObject : null;
        }

        /// <summary>Builds the template of the control's default style (Themes/generic.xaml of its assembly) once.</summary>
        internal void ApplyTemplate()
        {
            if (templateApplied || !(DefaultStyleKey is Type)) return;
            templateApplied = true;
            TemplateRoot = XamlLoader.BuildTemplate(this, (Type)DefaultStyleKey);
            if (TemplateRoot != null) TemplateRoot.VisualParent = this;
            OnApplyTemplate();
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { if (TemplateRoot != null) yield return TemplateRoot; }
        }

        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { }
        protected virtual void OnMouseLeave(MouseEventArgs e) { }

        /// <summary>A tap: the finger goes down and comes up on the control.</summary>
        internal virtual void Tap()
        {
            MouseButtonEventArgs args = new MouseButtonEventArgs();
            OnMouseLeftButtonDown(args);
            OnMouseLeftButtonUp(args);
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(OnContentChanged));

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement child = e.NewValue as UIElement;
            if (child != null) child.VisualParent = d;
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (TemplateRoot != null) yield return TemplateRoot;
                else if (Content is UIElement) yield return (UIElement)Content;
            }
        }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsEnabled && Click != null) Click(this, new RoutedEventArgs());
        }
    }

    public class HyperlinkButton : Button { }

    public class CheckBox : ContentControl
    {
        private bool? isChecked = false;
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                // Setting null raises Unchecked in this stub, while Silverlight's ToggleButton
                // raises Indeterminate for null.
                RoutedEventHandler handler = value == true ? Checked : Unchecked;
                if (handler != null) handler(this, new RoutedEventArgs());
            }
        }

        internal override void Tap()
        {
            if (IsEnabled) IsChecked = IsChecked != true;
        }
    }

    public class TextBlock : FrameworkElement
    {
        private string text = "";
        public string Text { get { return text; } set { text = value ?? ""; } }
    }

    public class TextBox : Control
    {
        private string text = "";
        public event TextChangedEventHandler TextChanged;

        public string Text
        {
            get { return text; }
            set
            {
                value = value ?? "";
                if (text == value) return;
                text = value;
                if (TextChanged != null) TextChanged(this, new TextChangedEventArgs());
            }
        }
    }

    public class Slider : Control
    {
        private double value;
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        public Slider() { Maximum = 10; }

        public double Value
        {
            get { return value; }
            set
            {
                double old = this.value;
                // Value is clamped only when it is set, so changing Minimum or Maximum afterwards
                // leaves it as it is. Silverlight's RangeBase instead coerces Value into the new
                // range.
                this.value = Math.Max(Minimum, Math.Min(Maximum, value));
                if (old != this.value && ValueChanged != null) ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(old, this.value));
            }
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    /// <summary>Setting Source fetches it, as the phone streams it, then raises MediaEnded.</summary>
    public class MediaElement : FrameworkElement
    {
        private static readonly Net.Http.HttpClient http = new Net.Http.HttpClient();
        private Uri source;
        public event RoutedEventHandler MediaEnded;

        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                if (value == null) return;
                Console.WriteLine("[media] " + value.AbsoluteUri);
                http.GetByteArrayAsync(value).ContinueWith(fetch =>
                {
                    Console.WriteLine(fetch.IsFaulted ? "[media] failed: " + fetch.Exception.GetBaseException().Message : "[media] played " + fetch.Result.Length + " bytes");
                    // MediaEnded follows the download at once, even a failed one, and nothing is
                    // played. Silverlight's MediaElement raises MediaEnded only when playback
                    // reaches the end, and raises MediaFailed when the source cannot be opened.
                    Dispatcher.BeginInvoke(() => { if (MediaEnded != null) MediaEnded(this, new RoutedEventArgs()); });
                });
            }
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public UIElementCollection Children { get; private set; }
        public Panel() { Children = new UIElementCollection(this); }
        internal override IEnumerable<UIElement> VisualChildren { get { return Children; } }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public enum Orientation { Vertical, Horizontal }

    public class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; }
        public double MinHeight { get; set; }
    }

    public class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public List<RowDefinition> RowDefinitions { get; private set; }
        public List<ColumnDefinition> ColumnDefinitions { get; private set; }

        public Grid() { RowDefinitions = new List<RowDefinition>(); ColumnDefinitions = new List<ColumnDefinition>(); }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), null);

        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement child;
        public UIElement Child { get { return child; } set { child = value; if (value != null) value.VisualParent = this; } }
        internal override IEnumerable<UIElement> VisualChildren { get { if (child != null) yield return child; } }
    }

    public class ScrollViewer : ContentControl { }

    public class UserControl : Control
    {
        private UIElement content;
        public UIElement Content { get { return content; } set { content = value; if (value != null) value.VisualParent = this; } }
        internal override IEnumerable<UIElement> VisualChildren { get { if (content != null) yield return content; } }
    }

    [ContentProperty("Content")]
    public class Page : UserControl
    {
        public Navigation.NavigationService NavigationService { get; internal set; }
        protected virtual void OnNavigatedTo(Navigation.NavigationEventArgs e) { }
        internal void NavigatedTo(Navigation.NavigationEventArgs e) { OnNavigatedTo(e); }
    }
}

namespace System.Windows.Shapes
{
    public class Path : FrameworkElement
    {
        public Geometry Data { get; set; }
    }
}
