/*
 * Loads the photo gallery from the web once the page is built and lays the thumbnails out three
 * per row in a grid, each opening its full photo on a new page when tapped. Loading runs as async
 * void from the constructor, so the page shows an empty grid until the request finishes.
 */
using System;

namespace QuadaLix
{
    public partial class PhotoGalleryPage : ContentPage
    {
        List<PhotoGalleryItem> images;

        public PhotoGalleryPage()
        {
            InitializeComponent();
            Title = "Gallery";
            SetupButtonGrid();
        }

        private async void SetupButtonGrid()
        {
            TaskReturn taskReturn = await WebRequests.GetPhotoGallery();
            // On a null result nothing is added and the grid stays empty.
            if (taskReturn != null)
            {
                images = (List<PhotoGalleryItem>)taskReturn.TaskObject;
                String errorMessage = taskReturn.ErrorMessage;
                // Rounds up: 7 images give 7 / 3 = 2 rows, plus one for the remainder, so 3 rows.
                int numRows = images.Count / 3;
                if (images.Count % 3 > 0)
                    numRows += 1;
                // Create 3 columns
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Create x number of rows
                for (int i = 0; i < numRows; i++)
                    grid.RowDefinitions.Add(new RowDefinition { Height = 150 });

                int row = 0;
                int col = 0;
                foreach (PhotoGalleryItem item in images) {
                    var imageView = new FFImageLoading.Maui.CachedImage()
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                        CacheDuration = TimeSpan.FromDays(30),
                        DownsampleToViewSize = true,
                        RetryCount = 0,
                        RetryDelay = 250,
                        Source = item.ImageUrlThumbNail,
                        Margin = new Thickness(0,0,5,0)
                    };
                    var tap = new TapGestureRecognizer();
                    // Each foreach iteration has its own item, so every tap opens the photo it was
                    // attached to.
                    tap.Tapped += (o, e) =>
                    {
                       Navigation.PushAsync(new PhotoViewPage(item));
                    };
                    imageView.GestureRecognizers.Add(tap);

                    grid.Add(imageView, col, row);
                    // Fills left to right, wrapping after column 2: the fourth image lands at
                    // column 0, row 1.
                    if (col == 2)
                    {
                        col = 0;
                        row++;
                    }
                    else
                        col++;
                }
            }

        }
    }
}
