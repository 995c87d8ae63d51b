/*
 * Holds a text label paired with a System.Windows.Media color value.
 */
using System.Windows.Media;

namespace RennoTro
{
    public class ColorItem
    {
        public string Text { get; set; }
        public Color Color { get; set; }
    }
}
