using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BriveVik.Model
{
    /// <summary>
    /// The stored sign-in. Encrypted with AES under a key derived from the user and machine name,
    /// so the file holds neither value in plain text.
    /// </summary>
    public class Credentials
    {
        #region Properties

        public string Email { get; set; }

        public string Password { get; set; }

        #endregion Properties

        #region Methods

        public void Encrypt()
        {
            Email = Transform(Email, true);
            Password = Transform(Password, true);
        }

        public void Decrypt()
        {
            Email = Transform(Email, false);
            Password = Transform(Password, false);
        }

        /// <summary>
        /// The random IV stands before the cipher text in the Base64 string.
        /// </summary>
        private static string Transform(string text, bool encrypt)
        {
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.UserName + Environment.MachineName));

                if (encrypt)
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);

                    return Convert.ToBase64String(aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)).ToArray());
                }

                byte[] data = Convert.FromBase64String(text);
                aes.IV = data.Take(16).ToArray();

                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16));
            }
        }

        #endregion Methods
    }
}
