/*
 * Answer of the auth post; Token is then passed on as the bearer token.
 */
namespace BriveVik.Model
{
    public class TokenResponse
    {
        public string Token { get; set; }
    }
}
