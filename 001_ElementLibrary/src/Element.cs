/*
 * A button that adds two string dependency properties, Title and ThirdLine, next to the inherited
 * Content, so its default style and template can show three lines of text. Both constructors key
 * the default style to this type. The four-argument constructor also fixes a 221 by 100 size and
 * fills in the name and all three texts. Once the template is applied, OnApplyTemplate keeps its
 * RootElement border.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElementLibrary { public class Element:Button { private Border layoutRoot;
public Element() { this.DefaultStyleKey = typeof(Element); } public Element(string name, string title, string content, string thirdline) { this.DefaultStyleKey = typeof(Element); this.Width = 221; this.Height = 100; this.Name = name; this.Title = title; this.Content = content; this.ThirdLine = thirdline; }
 public override void OnApplyTemplate() { this.layoutRoot = this.GetTemplateChild("RootElement") as Border; base.OnApplyTemplate(); }
#region Title
/// <summary>
/// Registered once for the type, with metadata that gives no default, so Title reads null until it
/// is set.
/// </summary>
public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(Element), new PropertyMetadata(TitleChangedCallback));
public string Title { get { return (string) GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
private static void TitleChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args) { var element = obj as Element; element.Title = (string)args.NewValue; }
#endregion
#region ThirdLine
public static readonly DependencyProperty ThirdLineProperty = DependencyProperty.Register("ThirdLine", typeof(string), typeof(Element), new PropertyMetadata(ThirdLineChangedCallback));
public string ThirdLine { get { return (string) GetValue(ThirdLineProperty); } set { SetValue(ThirdLineProperty, value); } }
private static void ThirdLineChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args) { var element = obj as Element; element.ThirdLine = (string)args.NewValue; }
#endregion
}}
