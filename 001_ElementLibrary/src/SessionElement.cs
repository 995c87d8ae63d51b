/*
 * A templated control, not a button, that shows a Title and a Content string. Control has no
 * content property of its own, so Content is registered here as a string dependency property. The
 * three-argument constructor fixes a 400 by 80 size and sets the name and both texts, and
 * OnApplyTemplate keeps the template's RootElement border.
 */
using System.Windows;
using System.Windows.Controls;
namespace ElementLibrary { public class SessionElement : Control { private Border layoutRoot;

public SessionElement() { this.DefaultStyleKey = typeof(SessionElement); } public SessionElement(string name, string title, string content) { this.DefaultStyleKey = typeof(SessionElement); this.Width = 400; this.Height = 80; this.Name = name; this.Title = title; this.Content = content; }
 public override void OnApplyTemplate() { this.layoutRoot = this.GetTemplateChild("RootElement") as Border; base.OnApplyTemplate(); } 
#region Title
public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(SessionElement), new PropertyMetadata(TitleChangedCallback));
public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
private static void TitleChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args) { var element = obj as SessionElement; element.Title = (string)args.NewValue; }
#endregion
#region Content
/// <summary>
/// Registered under the name Content on this type, so XAML attributes and bindings named Content
/// reach this string property; it has no default and reads null until set.
/// </summary>
public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(string), typeof(SessionElement), new PropertyMetadata(ContentChangedCallback));
public string Content { get { return (string)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
private static void ContentChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args) { var element = obj as SessionElement; element.Content = (string)args.NewValue; }
#endregion
}}
