/*
 * An image gallery page that does nothing beyond loading its XAML layout.
 */
namespace QuadaLix;

public partial class ImageGalleryPage : ContentPage
{
    public ImageGalleryPage()
    {
        InitializeComponent();
    }
}
