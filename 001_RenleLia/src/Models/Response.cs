/*
 * Reply shapes the API's JSON is read into. Most derive from Response and so carry Code and
 * Message, plus one payload such as a gig id, chat room, post or show. The Create*Response classes
 * and RootRegister do not derive from it and carry no Code.
 */
namespace RenleLia.Models
{
    /// <summary>
    /// The API's plain reply: a status Code as text ("200", "400"...) and a Message.
    /// </summary>
    public class Response
    {
        /// <summary>
        /// Text, not a number, so compare it as a string ("200"), not as an int.
        /// </summary>
        public string Code { get; set; }
        public string Message { get; set; }
    }

    public class CancelGigResponse : Response
    {
        public string GigId { get; set; }
    }

    public class ApplyForSpotResponse : Response
    {
        public string GigId { get; set; }
    }

    public class CreateRoomResponse : Response
    {
        public ChatRoom ChatRoom { get; set; }
    }

    public class CreatePostResponse : Response
    {
        public Post Post { get; set; }
    }

    public class DeletePostResponse : Response
    {
    }

    /// <summary>
    /// Carries only Message; unlike the Response-based replies it has no Code to check.
    /// </summary>
    public class CreateMessageResponse
    {
        public string Message { get; set; }
    }

    public class CreateCommentResponse
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// GigId, like Code, comes as text.
    /// </summary>
    public class CreateGigResponse
    {
        public string Message { get; set; }
        public string GigId { get; set; }
    }

    public class CreateComedyClubResponse
    {
        public string Message { get; set; }
        public string ClubId { get; set; }
    }

    public class RenleLiaComedyFestivalRegisterResponse : Response
    {
        public RenleLiaComedyFestival Show { get; set; }
    }

    /// <summary>
    /// The register reply: Message is the text "true" on success.
    /// </summary>
    public class RootRegister
    {
        public string Message { get; set; }
    }
}
