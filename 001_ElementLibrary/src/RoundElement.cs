/*
 * A 442 by 90 button whose inherited Content is left empty, with its text held instead in six
 * string dependency properties: Title, Time, Distance, Calories, Speed and Pace. Both constructors
 * key the default style to this type and set the fixed size. The seven-argument constructor also
 * assigns the name and every text value so the template can bind to them. OnApplyTemplate stores
 * the template's RootElement border after the template is applied.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElementLibrary { public class RoundElement : Button { private Border layoutRoot;
/// <summary>
/// Both constructors set Content to an empty string, so the inherited content slot stays blank and
/// only the named properties carry text; the parameterless one keeps the same fixed size as the
/// full one.
/// </summary>
public RoundElement() { this.DefaultStyleKey = typeof(RoundElement); this.Width = 442; this.Height = 90; this.Content = ""; } public RoundElement(string name, string title, string time, string distance, string calories, string speed, string pace) { this.DefaultStyleKey = typeof(RoundElement); this.Width = 442; this.Height = 90; this.Name = name; this.Title = title; this.Content = ""; this.Time = time; this.Distance = distance; this.Calories = calories; this.Speed = speed; this.Pace = pace; }
 /// <summary>
 /// GetTemplateChild returns null when the template has no part named RootElement, and the as cast
 /// yields null when that part is not a Border, so layoutRoot can be null afterwards.
 /// </summary>
 public override void OnApplyTemplate() { this.layoutRoot = this.GetTemplateChild("RootElement") as Border; base.OnApplyTemplate(); }
#region Title
public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(RoundElement), new PropertyMetadata(TitleChangedCallback));
public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
/// <summary>
/// The property system calls this after Title changes; it casts the sender back to RoundElement and
/// writes the new value through the public setter.
/// </summary>
private static void TitleChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args) { var element = obj as RoundElement; element.Title = (string)args.NewValue; }
#endregion
#region Time
/// <summary>
/// Time, Distance, Calories, Speed and Pace follow the same pattern as Title: each is a string
/// dependency property with no default, so each reads null until it is assigned.
/// </summary>
public static readonly DependencyProperty TimeProperty = DependencyProperty.Register("Time", typeof(string), typeof(RoundElement), new PropertyMetadata(TimeChangedCallback));
public string Time { get { return (string)GetValue(TimeProperty); } set { SetValue(TimeProperty, value); } }
private static void TimeChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args) { var element = obj as RoundElement; element.Time = (string)args.NewValue; }
#endregion
#region Distance
public static readonly DependencyProperty DistanceProperty = DependencyProperty.Register("Distance", typeof(string), typeof(RoundElement), new PropertyMetadata(DistanceChangedCallback));
public string Distance { get { return (string)GetValue(DistanceProperty); } set { SetValue(DistanceProperty, value); } }
private static void DistanceChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args) { var element = obj as RoundElement; element.Distance = (string)args.NewValue; }
#endregion
#region Calories
public static readonly DependencyProperty CaloriesProperty = DependencyProperty.Register("Calories", typeof(string), typeof(RoundElement), new PropertyMetadata(CaloriesChangedCallback));
public string Calories { get { return (string)GetValue(CaloriesProperty); } set { SetValue(CaloriesProperty, value); } }
private static void CaloriesChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args) { var element = obj as RoundElement; element.Calories = (string)args.NewValue; }
#endregion
#region Speed
public static readonly DependencyProperty SpeedProperty = DependencyProperty.Register("Speed", typeof(string), typeof(RoundElement), new PropertyMetadata(SpeedChangedCallback));
public string Speed { get { return (string)GetValue(SpeedProperty); } set { SetValue(SpeedProperty, value); } }
private static void SpeedChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args) { var element = obj as RoundElement; element.Speed = (string)args.NewValue; }
#endregion
#region Pace
public static readonly DependencyProperty PaceProperty = DependencyProperty.Register("Pace", typeof(string), typeof(RoundElement), new PropertyMetadata(PaceChangedCallback));
public string Pace { get { return (string)GetValue(PaceProperty); } set { SetValue(PaceProperty, value); } }
private static void PaceChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args) { var element = obj as RoundElement; element.Pace = (string)args.NewValue; }
#endregion
}}
