/*
 * Button that shows one image while idle and swaps to a second image while the left button is held
 * down. Each string property turns its path into a BitmapImage inside its own ImageBrush, and only
 * the idle-image setter puts its brush on Background. Pressing sets a flag and shows the pressed
 * brush. Releasing, or leaving the control while still pressed, restores the idle brush and clears
 * the flag.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Input;
using System.Windows.Controls;

namespace RennoTro
{
    public class PictureButton : Button
    {
        /// <summary>
        /// Idle and pressed brushes, both created as ImageBrush in the constructor; the property
        /// setters cast them back to ImageBrush to set their image.
        /// </summary>
        Brush BackgroundBrush;
        Brush BackgroundPressedBrush;

        /// <summary>
        /// True between a left-button press and its release, so OnMouseLeave knows whether to
        /// restore the idle look.
        /// </summary>
        bool MouseDown = false;

        //Dependency Property for BackgroundPressed
        public static readonly DependencyProperty BackgroundPressedProperty = DependencyProperty.Register(
            "BackgroundPressed",            //property name
            typeof(string),                 //type
            typeof(PictureButton),          //owner type
            new PropertyMetadata(null)      //type metadata
            );

        string _BackgroundPressed;

        //Dependency Property for Button image
        public static readonly DependencyProperty BackgroundImgProperty = DependencyProperty.Register(
            "BackgroundImg",
            typeof(string),
            typeof(PictureButton),
            new PropertyMetadata(null)
            );

        string _BackgroundImg;

        public PictureButton()
        {
            this.DefaultStyleKey = typeof(PictureButton);
            BackgroundPressedBrush = new ImageBrush();
            BackgroundBrush = new ImageBrush();
        }

        //Property used to set the pressed background image from xaml
        public string BackgroundPressed
        {
            get
            {
                return _BackgroundPressed;
            }
            set
            {
                _BackgroundPressed = value;
                // Paths starting with "http" become absolute URIs and anything else relative, e.g.
                // "/Images/Pressed.png"; a null value throws here.
                if (value.StartsWith("http"))
                    ((ImageBrush)BackgroundPressedBrush).ImageSource = new BitmapImage(new Uri(value, UriKind.Absolute));
                else
                    ((ImageBrush)BackgroundPressedBrush).ImageSource = new BitmapImage(new Uri(value, UriKind.Relative));
            }
        }

        //Property used to set the background image from xaml
        public string BackgroundImg
        {
            get
            {
                return _BackgroundImg;
            }
            set
            {

                _BackgroundImg = value;
                if (value.StartsWith("http"))
                    ((ImageBrush)BackgroundBrush).ImageSource = new BitmapImage(new Uri(value, UriKind.Absolute));
                else
                    ((ImageBrush)BackgroundBrush).ImageSource = new BitmapImage(new Uri(value, UriKind.Relative));
                // Only this setter assigns Background; the pressed brush is shown just during a
                // press.
                this.Background = BackgroundBrush;
            }
        }

        //Overload Button mouse events
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            MouseDown = true;
            this.Background = BackgroundPressedBrush;
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // A null argument marks the call made from OnMouseLeave, which skips the base handler
            // and only restores the look.
            if (e != null)
                base.OnMouseLeftButtonUp(e);
            this.Background = BackgroundBrush;
            MouseDown = false;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (MouseDown)
                this.OnMouseLeftButtonUp(null);
        }
    }
}
