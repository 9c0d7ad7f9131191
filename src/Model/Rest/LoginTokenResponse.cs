/*
 * Answer of the loginToken call, which holds the token it issues.
 */
namespace BriveVik.Model.Rest
{
    public class LoginTokenResponse
    {
        public string LoginToken { get; set; }
    }
}
