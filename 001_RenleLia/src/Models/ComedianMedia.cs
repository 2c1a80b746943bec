namespace RenleLia.Models
{
    /// <summary>
    /// An item of a comedian's gallery. TypeId 2 is a still image; anything else is a video.
    /// </summary>
    public class ComedianMedia
    {
        public int TypeId { get; set; }
        public string FilePath { get; set; }
        public string ThumbnailPath { get; set; }
    }
}
