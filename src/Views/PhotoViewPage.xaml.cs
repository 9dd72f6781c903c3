/*
 * Shows the full-size image of the gallery item it is given.
 */
namespace QuadaLix;

public partial class PhotoViewPage : ContentPage
{
	public PhotoViewPage(PhotoGalleryItem item)
	{
		InitializeComponent();
		image.Source = item.ImageUrl;
	}
}
