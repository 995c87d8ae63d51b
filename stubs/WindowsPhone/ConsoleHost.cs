// Stand-in for the phone itself: the touch screen and display (commands read from the input, the
// current page's texts printed), the host's settings (storage folder, GPS track) and the app's
// lifetime (Launching, Closing, Deactivated, Activated).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Input.Touch;

namespace PhoneHost
{
    public static class ConsoleHost
    {
        private const string DeactivatedMarker = "__Deactivated";
        /// <summary>The folder that holds the app's isolated storage (PHONE_STORAGE).</summary>
        public static string StorageFolder = Environment.GetEnvironmentVariable("PHONE_STORAGE") ?? "IsolatedStore";
        /// <summary>The track that the GPS replays (PHONE_GPS_TRACK); none gives NoData.</summary>
        public static string TrackFile = Environment.GetEnvironmentVariable("PHONE_GPS_TRACK");
        private static TextReader input = Console.In;
        private static Application application;
        private static bool closed;

        /// <summary>Starts the app's services and raises Launching, or Activated when it returns after Deactivated.</summary>
        public static void Launch(Application app)
        {
            application = app;
            foreach (IApplicationService service in app.ApplicationLifetimeObjects.OfType<IApplicationService>())
                service.StartService(new ApplicationServiceContext());
            string marker = System.IO.Path.Combine(StorageFolder, DeactivatedMarker);
            if (File.Exists(marker))
            {
                File.Delete(marker);
                PhoneApplicationService.Current.RaiseActivated();
            }
            else
            {
                PhoneApplicationService.Current.RaiseLaunching();
            }
        }

        /// <summary>Runs the UI thread and the person's commands until the app closes or the input ends.</summary>
        public static void Run(PhoneApplicationFrame frame, TextReader commands)
        {
            input = commands;
            Deployment.Current.Dispatcher.Run(TimeSpan.Zero);
            string line;
            while (!closed && (line = input.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                Execute(frame, line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries));
                Deployment.Current.Dispatcher.Run(TimeSpan.Zero);
                // The layout pass: the controls on screen get their templates.
                OnScreen((UIElement)frame.Content, 0).Count();
            }
            if (!closed) End(false);
        }

        /// <summary>A modal answer from the input (MessageBox, pickers); null when the input ends.</summary>
        internal static string ReadAnswer(Func<string, bool> valid)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                Console.WriteLine("> " + line);
                if (valid(line)) return line;
                Console.WriteLine("[not an answer: " + line + "]");
            }
            return null;
        }

        private static void Execute(PhoneApplicationFrame frame, string[] words)
        {
            PhoneApplicationPage page = (PhoneApplicationPage)frame.Content;
            string command = words.Length > 0 ? words[0] : "";
            string argument = words.Length > 2 ? words[2] : "";
            FrameworkElement element = words.Length > 1 ? OnScreen(page, 0).OfType<FrameworkElement>().FirstOrDefault(e => e.Name == words[1]) : null;
            if (new[] { "tap", "type", "pick", "slide" }.Contains(command) && element == null)
            {
                Console.WriteLine("[not on screen: " + (words.Length > 1 ? words[1] : "") + "]");
                return;
            }
            switch (command)
            {
                case "tap":
                    ((Control)element).Tap();
                    break;
                case "type":
                    element.RaiseFocus(true);
                    ((TextBox)element).Text = argument;
                    element.RaiseFocus(false);
                    break;
                case "pick":
                    ((ListPicker)element).SelectedIndex = int.Parse(argument);
                    break;
                case "slide":
                    ((Slider)element).Value = double.Parse(argument, CultureInfo.InvariantCulture);
                    break;
                case "swipe":
                    float deltaX = words[1] == "left" ? -200 : 200;
                    TouchPanel.Drag(deltaX);
                    foreach (UIElement moved in OnScreen(page, 0).Where(e => e.HasMouseMove).ToList()) moved.RaiseMouseMove();
                    ((UIElement)page.FindName("LayoutRoot")).RaiseManipulationCompleted(new Point(deltaX, 0));
                    break;
                case "back":
                    CancelEventArgs back = new CancelEventArgs();
                    page.BackKeyPress(back);
                    if (!back.Cancel)
                    {
                        if (frame.CanGoBack) frame.GoBack();
                        else End(false);
                    }
                    break;
                case "wait":
                    Deployment.Current.Dispatcher.Run(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
                    break;
                case "screen":
                    Console.WriteLine("[screen " + page.GetType().Name + "]");
                    foreach (FrameworkElement shown in OnScreen(page, 0).OfType<FrameworkElement>())
                    {
                        string text = Describe(shown);
                        if (text != null) Console.WriteLine("  " + (string.IsNullOrEmpty(shown.Name) ? "" : shown.Name + ": ") + text);
                    }
                    break;
                case "deactivate":
                    End(true);
                    break;
                default:
                    Console.WriteLine("[commands: tap NAME, type NAME TEXT, pick NAME INDEX, slide NAME VALUE, swipe left|right, back, wait SECONDS, screen, deactivate]");
                    break;
            }
        }

        /// <summary>
        /// The elements a person sees, in the order of the tree: visible, and within the screen's
        /// width after the Canvas.Left offsets (an element 480 wide unless it says). Controls get their templates here, as at layout.
        /// </summary>
        private static IEnumerable<UIElement> OnScreen(UIElement element, double x)
        {
            if (element == null || element.Visibility != Visibility.Visible) yield break;
            if (element.VisualParent is Canvas) x += Canvas.GetLeft(element);
            double width = element is FrameworkElement && !double.IsNaN(((FrameworkElement)element).Width) ? ((FrameworkElement)element).Width : 480;
            if (x + width <= 0 || x >= 480) yield break;
            if (element is Control) ((Control)element).ApplyTemplate();
            yield return element;
            foreach (UIElement child in element.VisualChildren.ToList())
                foreach (UIElement shown in OnScreen(child, x))
                    yield return shown;
        }

        private static string Describe(FrameworkElement element)
        {
            if (element.InTemplate) return null;
            if (element is TextBlock) return ((TextBlock)element).Text.Length > 0 ? ((TextBlock)element).Text : null;
            if (element is TextBox) return "[" + ((TextBox)element).Text + "]";
            if (element is CheckBox) return (((CheckBox)element).IsChecked == true ? "[x] " : "[ ] ") + ((CheckBox)element).Content;
            if (element is ListPicker) return "<" + ((ListPicker)element).SelectedItem + ">";
            if (element is Slider) return ((Slider)element).Value.ToString(CultureInfo.InvariantCulture);
            if (element is Image) return ((Image)element).Source is BitmapImage ? "image " + System.IO.Path.GetFileName(((BitmapImage)((Image)element).Source).UriSource.OriginalString) : null;
            if (element is System.Windows.Shapes.Path) return ((System.Windows.Shapes.Path)element).Data is PathGeometry ? Describe((PathGeometry)((System.Windows.Shapes.Path)element).Data) : null;
            if (element is Pushpin) return ((Pushpin)element).Location == null ? null : "pin at " + ((Pushpin)element).Location;
            Map map = element as Map;
            if (map != null)
                return "map at " + map.Center + ", zoom " + map.ZoomLevel + ", " + (map.Mode is AerialMode ? "aerial" : "road") + ", route of " + map.Children.OfType<MapPolyline>().Sum(l => l.Locations == null ? 0 : l.Locations.Count) + " points";
            Control control = element as Control;
            if (control != null && control.TemplateRoot != null)
                return string.Join(" | ", OnScreen(control.TemplateRoot, 0).OfType<TextBlock>().Select(t => t.Text).Where(t => t.Length > 0));
            if (element is ContentControl && ((ContentControl)element).Content is string) return "(" + ((ContentControl)element).Content + ")";
            return null;
        }

        /// <summary>A graph: its segments and the points the curve goes through.</summary>
        private static string Describe(PathGeometry graph)
        {
            IEnumerable<Point> points = graph.Figures.SelectMany(f => new[] { f.StartPoint }.Concat(f.Segments.OfType<BezierSegment>().Select(s => s.Point3)));
            return "graph of " + graph.Figures.Sum(f => f.Segments.Count) + " segments through " + string.Join(" ", points.Select(p => p.X.ToString("0", CultureInfo.InvariantCulture) + "," + p.Y.ToString("0", CultureInfo.InvariantCulture)));
        }

        private static void End(bool deactivate)
        {
            closed = true;
            if (deactivate)
            {
                // Here deactivation always ends the run, and the next Launch raises Activated. On
                // the phone, a deactivated app can also stay dormant and come back with its
                // objects still in memory.
                PhoneApplicationService.Current.RaiseDeactivated();
                File.WriteAllText(System.IO.Path.Combine(StorageFolder, DeactivatedMarker), "");
            }
            else
            {
                PhoneApplicationService.Current.RaiseClosing();
            }
            IsolatedStorageSettings.ApplicationSettings.Save();
            foreach (IApplicationService service in application.ApplicationLifetimeObjects.OfType<IApplicationService>())
                service.StopService();
            Console.WriteLine(deactivate ? "[deactivated: the app's process ends]" : "[closed]");
        }
    }
}
