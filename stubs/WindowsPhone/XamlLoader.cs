// Stand-in for the phone's XAML parser (Application.LoadComponent): builds the element tree from
// the XAML embedded in the app's assemblies and the controls' templates from Themes/generic.xaml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
    }
}

namespace PhoneHost
{
    internal static class XamlLoader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] PresentationNamespaces = { "System.Windows.Controls", "System.Windows", "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Shapes" };

        /// <summary>"/Assembly;component/path" names a resource of that assembly; "/path" one of the app's.</summary>
        private static Assembly AssemblyOf(Uri uri, out string path)
        {
            string location = uri.OriginalString.TrimStart('/');
            int component = location.IndexOf(";component/", StringComparison.Ordinal);
            if (component < 0)
            {
                path = location;
                return Application.Current.GetType().Assembly;
            }
            path = location.Substring(component + 11);
            return LoadAssembly(location.Substring(0, component));
        }

        private static Assembly LoadAssembly(string name)
        {
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            if (loaded != null) return loaded;
            try { return Assembly.Load(name); }
            catch (IOException) { return null; }
        }

        internal static byte[] ReadResource(Uri uri)
        {
            string path;
            Assembly assembly = AssemblyOf(uri, out path);
            using (Stream stream = assembly == null ? null : assembly.GetManifestResourceStream(path))
            {
                if (stream == null) throw new IOException("No resource " + uri.OriginalString);
                MemoryStream bytes = new MemoryStream();
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        private static XElement ReadXaml(Uri uri) { return XDocument.Load(new MemoryStream(ReadResource(uri))).Root; }

        internal static Type ClassOf(Uri uri)
        {
            string path;
            return AssemblyOf(uri, out path).GetType((string)ReadXaml(uri).Attribute(X + "Class"), true);
        }

        internal static void Load(object component, Uri uri)
        {
            Builder builder = new Builder(component, null, new Dictionary<string, object>());
            builder.Fill(component, ReadXaml(uri));
            if (component is FrameworkElement) ((FrameworkElement)component).NameScope = builder.Names;
        }

        /// <summary>The template of the style for styleKey in its assembly's Themes/generic.xaml, built for control.</summary>
        internal static UIElement BuildTemplate(Control control, Type styleKey)
        {
            using (Stream stream = styleKey.Assembly.GetManifestResourceStream("Themes/generic.xaml"))
            {
                if (stream == null) return null;
                XElement style = XDocument.Load(stream).Root.Elements().FirstOrDefault(e => e.Name.LocalName == "Style" && ((string)e.Attribute("TargetType") ?? "").Split(':').Last() == styleKey.Name);
                XElement template = style == null ? null : style.Descendants().FirstOrDefault(e => e.Name.LocalName == "ControlTemplate");
                XElement root = template == null ? null : template.Elements().FirstOrDefault();
                return root == null ? null : (UIElement)new Builder(control, control, control.TemplateNames).Build(root);
            }
        }

        private class Builder
        {
            private readonly object component;
            private readonly Control templatedParent;
            internal readonly Dictionary<string, object> Names;

            internal Builder(object component, Control templatedParent, Dictionary<string, object> names)
            {
                this.component = component;
                this.templatedParent = templatedParent;
                Names = names;
            }

            internal object Build(XElement element)
            {
                object built = Activator.CreateInstance(TypeOf(element.Name.NamespaceName, element.Name.LocalName, true));
                if (templatedParent != null && built is UIElement) ((UIElement)built).InTemplate = true;
                Fill(built, element);
                return built;
            }

            internal void Fill(object target, XElement element)
            {
                foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
                    SetAttribute(target, attribute);
                foreach (XElement child in element.Elements())
                {
                    int dot = child.Name.LocalName.IndexOf('.');
                    if (dot >= 0) SetPropertyElement(target, child.Name.LocalName.Substring(dot + 1), child);
                    else AddContent(target, Build(child));
                }
            }

            private void SetAttribute(object target, XAttribute attribute)
            {
                if (attribute.Name == X + "Name")
                {
                    // A repeated x:Name overwrites the earlier entry here; the phone's parser
                    // throws for a duplicate name in one name scope.
                    Names[attribute.Value] = target;
                    if (target is FrameworkElement) ((FrameworkElement)target).Name = attribute.Value;
                    return;
                }
                if (attribute.Name.Namespace == X) return;
                string name = attribute.Name.LocalName;
                int dot = name.IndexOf('.');
                if (dot >= 0)
                {
                    SetAttached(target, attribute.Name.NamespaceName, name.Substring(0, dot), name.Substring(dot + 1), attribute.Value);
                    return;
                }
                EventInfo handlerEvent = target.GetType().GetEvent(name);
                if (handlerEvent != null)
                {
                    MethodInfo handler = component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (handler == null) throw new XamlParseException(component.GetType().Name + " has no handler " + attribute.Value + " for " + name + ".");
                    handlerEvent.AddEventHandler(target, Delegate.CreateDelegate(handlerEvent.EventHandlerType, component, handler));
                    return;
                }
                PropertyInfo property = target.GetType().GetProperties().FirstOrDefault(p => p.Name == name && p.CanWrite);
                // A property name the element type lacks is skipped here; the phone's XAML parser
                // throws a XamlParseException for an unknown attribute.
                if (property != null) Bind(target, property, attribute.Value);
            }

            /// <summary>Grid.*, Canvas.* and other owners' attached values; unknown ones are styling and left out.</summary>
            private void SetAttached(object target, string ns, string owner, string name, string value)
            {
                Type ownerType = TypeOf(ns, owner, false);
                FieldInfo field = ownerType == null ? null : ownerType.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static);
                // An unknown attached property is dropped silently here, where the phone's parser
                // throws.
                if (field == null || !(target is DependencyObject)) return;
                DependencyProperty dp = (DependencyProperty)field.GetValue(null);
                ((DependencyObject)target).SetValue(dp, Convert(value, dp.PropertyType));
            }

            private void SetPropertyElement(object target, string name, XElement element)
            {
                PropertyInfo property = target.GetType().GetProperties().FirstOrDefault(p => p.Name == name);
                if (property == null) return;
                object current = property.GetValue(target);
                foreach (XElement child in element.Elements())
                {
                    object value = Build(child);
                    if (current is ResourceDictionary)
                        ((ResourceDictionary)current).Add((string)child.Attribute(X + "Key") ?? (string)child.Attribute(X + "Name"), value);
                    else if (current is IList)
                        ((IList)current).Add(value);
                    else
                        property.SetValue(target, value);
                }
            }

            private static void AddContent(object target, object child)
            {
                ContentPropertyAttribute content = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
                if (content == null) throw new XamlParseException(target.GetType().Name + " takes no content.");
                PropertyInfo property = target.GetType().GetProperties().First(p => p.Name == content.Name);
                if (typeof(IList).IsAssignableFrom(property.PropertyType))
                    ((IList)property.GetValue(target)).Add(child);
                else
                    property.SetValue(target, child);
            }

            /// <summary>A plain value, or {TemplateBinding P}, {Binding [Path]} on the DataContext or {Binding Path, Source={StaticResource K}}; other extensions are styling, left out.</summary>
            private void Bind(object target, PropertyInfo property, string text)
            {
                if (!text.StartsWith("{"))
                {
                    object value = Convert(text, property.PropertyType);
                    if (value != null) property.SetValue(target, value);
                    return;
                }
                Match extension = Regex.Match(text, @"^\{(\w+)\s*(.*)\}$");
                string kind = extension.Groups[1].Value, arguments = extension.Groups[2].Value.Trim();
                string path = Regex.Match(arguments, @"^(?:Path=)?([\w.]+)\s*(?:,|$)").Groups[1].Value;
                string source = Regex.Match(arguments, @"Source=\{StaticResource\s+(\w+)\}").Groups[1].Value;
                if (kind == "TemplateBinding" && templatedParent != null)
                {
                    DependencyProperty dp = FindProperty(templatedParent.GetType(), arguments);
                    if (dp == null) return;
                    Action update = () => property.SetValue(target, Convert(templatedParent.GetValue(dp), property.PropertyType));
                    update();
                    templatedParent.PropertyValueChanged += changed => { if (changed == dp) update(); };
                }
                else if (kind == "Binding" && source.Length > 0)
                {
                    // A Source binding is read once here; a real Binding also follows later change
                    // notifications from its source.
                    property.SetValue(target, Convert(Evaluate(Resource(source), path), property.PropertyType));
                }
                else if (kind == "Binding" && target is FrameworkElement)
                {
                    FrameworkElement element = (FrameworkElement)target;
                    if (element.DataContextBindings == null) element.DataContextBindings = new List<Action<object>>();
                    element.DataContextBindings.Add(context => property.SetValue(target, Convert(Evaluate(context, path), property.PropertyType)));
                }
            }

            private object Resource(string key)
            {
                if (component is FrameworkElement) return ((FrameworkElement)component).Resources[key];
                return Application.Current.Resources[key];
            }

            private static object Evaluate(object source, string path)
            {
                foreach (string step in path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
                    source = source == null ? null : source.GetType().GetProperty(step).GetValue(source);
                return source;
            }

            private static DependencyProperty FindProperty(Type type, string name)
            {
                for (; type != null; type = type.BaseType)
                {
                    FieldInfo field = type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                    if (field != null) return (DependencyProperty)field.GetValue(null);
                }
                return null;
            }

            private Type TypeOf(string ns, string name, bool required)
            {
                string[] namespaces = PresentationNamespaces;
                List<Assembly> assemblies = new List<Assembly> { component.GetType().Assembly, typeof(XamlLoader).Assembly };
                if (ns.StartsWith("clr-namespace:"))
                {
                    string[] parts = ns.Substring(14).Split(';');
                    namespaces = new[] { parts[0] };
                    if (parts.Length > 1) assemblies.Add(LoadAssembly(parts[1].Substring(parts[1].IndexOf('=') + 1)));
                }
                assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
                foreach (Assembly assembly in assemblies.Where(a => a != null))
                    foreach (string n in namespaces)
                    {
                        Type type = assembly.GetType(n + "." + name);
                        if (type != null) return type;
                    }
                if (required) throw new XamlParseException("Unknown element " + name + " (" + ns + ").");
                return null;
            }

            /// <summary>Numbers, bool, enums, Thickness, GridLength, Duration, TimeSpan and Uri; styling values (brushes, fonts) give null.</summary>
            private static object Convert(object value, Type type)
            {
                if (value == null || type.IsInstanceOfType(value)) return value;
                type = Nullable.GetUnderlyingType(type) ?? type;
                string text = value.ToString();
                CultureInfo invariant = CultureInfo.InvariantCulture;
                double[] numbers = type == typeof(Thickness) ? text.Split(',').Select(n => double.Parse(n, invariant)).ToArray() : null;
                if (type == typeof(string)) return text;
                if (type == typeof(double)) return text == "Auto" ? double.NaN : double.Parse(text, invariant);
                if (type == typeof(int) || type == typeof(bool)) return System.Convert.ChangeType(text, type, invariant);
                if (type.IsEnum) return Enum.Parse(type, text, true);
                if (type == typeof(TimeSpan)) return TimeSpan.Parse(text, invariant);
                if (type == typeof(Duration)) return new Duration(TimeSpan.Parse(text, invariant));
                if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
                if (type == typeof(Thickness))
                    return numbers.Length == 1 ? new Thickness(numbers[0]) : numbers.Length == 2 ? new Thickness(numbers[0], numbers[1], numbers[0], numbers[1]) : new Thickness(numbers[0], numbers[1], numbers[2], numbers[3]);
                if (type == typeof(GridLength))
                {
                    if (text == "Auto") return GridLength.Auto;
                    if (text.EndsWith("*")) return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), invariant), GridUnitType.Star);
                    return new GridLength(double.Parse(text, invariant));
                }
                // Brushes, fonts and other types give null, so the property keeps its default; the
                // phone's parser converts such text, for example "Red" to a SolidColorBrush.
                return null;
            }
        }
    }
}
