namespace DorveNo.DataTransferObjects.DTO
{
    /// <summary>
    /// An external sign-in provider; Url is the backend path that starts its sign-in.
    /// </summary>
    public class ExternalLoginModel
    {
        public string Url { get; set; }
    }

    /// <summary>
    /// The result of registering an external sign-in: the identity token.
    /// </summary>
    public class FacebookInfos
    {
        public string Access_token { get; set; }
    }

    /// <summary>
    /// A support request sent to the backend: the user's text and an optional attached picture.
    /// </summary>
    public class SupportRequestMessage
    {
        public string Message { get; set; }
        public byte[] Attachment { get; set; }
    }
}

namespace DorveNo.DataTransferObjects.DTO.Apple
{
    /// <summary>
    /// The Apple account details posted to the backend's Apple sign-in.
    /// </summary>
    public class AppleUser
    {
        public string Email { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string RealUserStatus { get; set; }
        public string UserId { get; set; }
        public string JwtRaw { get; set; }
        public bool IsApple { get; set; }
    }
}
