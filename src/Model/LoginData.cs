/*
 * Email and password, posted as the JSON body of the sign-in call.
 */
namespace BriveVik.Model
{
    public class LoginData
    {
        public string Email { get; set; }

        public string Password { get; set; }
    }
}
