// Stand-in for FFImageLoading.Maui.CachedImage (not served here): an Image with the caching settings the pages set.
using Microsoft.Maui.Controls;

namespace FFImageLoading.Maui
{
    public class CachedImage : Image
    {
        public TimeSpan? CacheDuration { get; set; }
        public bool DownsampleToViewSize { get; set; }
        public int RetryCount { get; set; } = 3;
        public int RetryDelay { get; set; } = 250;
        public ImageSource LoadingPlaceholder { get; set; }
        public ImageSource ErrorPlaceholder { get; set; }
    }
}
