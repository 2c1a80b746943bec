using Xamarin.Essentials;

namespace RenleLia.Models
{
    /// <summary>
    /// A post on the feed. TypeId: 1 text, 2 image, 4 video. A post can also carry the Gig it tells
    /// of. The lower-case properties are display values the row templates bind, worked out from the
    /// rest as Comment does.
    /// </summary>
    public class Post
    {
        public int Id { get; set; }
        public User User { get; set; }
        public string Text { get; set; }
        public int TypeId { get; set; }
        public string Timestamp { get; set; }
        public int LikesCount { get; set; }
        public int CommentsCount { get; set; }
        public bool HasUserLiked { get; set; }
        public string FriendlyUrl { get; set; }
        public PostImage PostImage { get; set; }
        public PostImage PostImageThumbnail { get; set; }
        public PostVideo PostVideo { get; set; }
        public Gig Gig { get; set; }

        public string TextWithHTML
        {
            get { return Text; }
        }

        public bool IsTextVisible
        {
            get { return !string.IsNullOrEmpty(Text); }
        }

        /// <summary>
        /// The same relative time a comment shows, e.g. "45s", "3h", "Yesterday".
        /// </summary>
        public string formatted_timestamp
        {
            get { return new Comment { Timestamp = Timestamp }.formatted_timestamp; }
        }

        public string likes_count_formatted
        {
            get { return LikesCount <= 0 ? "" : LikesCount.ToString(); }
        }

        public string comments_count_formatted
        {
            get { return CommentsCount <= 0 ? "" : CommentsCount.ToString(); }
        }

        public string like_button_image
        {
            get
            {
                if (HasUserLiked)
                {
                    return "heartliked60.png";
                }
                return AppInfo.RequestedTheme == AppTheme.Dark ? "heart60DarkMode.png" : "heart60.png";
            }
        }

        public bool gig_card_visible
        {
            get { return Gig != null; }
        }

        public bool post_image_visible
        {
            get { return TypeId == 2 && PostImage != null; }
        }

        public bool post_video_visible
        {
            get { return TypeId == 4 && PostVideo != null; }
        }
    }

    public class PostImage
    {
        public string FilePath { get; set; }
    }

    public class PostVideo
    {
        public string FilePath { get; set; }
    }
}
