/*
 * SQLite row type storing one site's image bytes, keyed by the placement id in the _id column.
 */
using SQLite;

namespace QuadaLix
{
    public class CustomImage
    {
        [PrimaryKey, Column("_id")] public int ImagePlacementId { get; set; }
        public string SiteId { get; set; }
        public byte[] ImageBytes { get; set; }
        public CustomImage()
        {
            SiteId = "";
            // Starts null rather than an empty array until bytes are assigned.
            ImageBytes = null;
            ImagePlacementId = 0;
        }
    } // class CustomImage
}
