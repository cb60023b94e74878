/*
 * Gives a Button a Source image dependency property so XAML styles and bindings can set an image;
 * the CLR property only wraps GetValue and SetValue on it.
 */
using System.Windows.Controls;

namespace Setup
{
    public class ImageButton : Button
    {
        public System.Windows.Media.ImageSource Source
        {
            get => this.GetValue(SourceProperty) as System.Windows.Media.ImageSource;
            set => this.SetValue(SourceProperty, value);
        }
        public static readonly System.Windows.DependencyProperty
            SourceProperty = System.Windows.DependencyProperty.Register(
                "Source",
                typeof(System.Windows.Media.ImageSource),
                typeof (ImageButton)
                );
    }
}
