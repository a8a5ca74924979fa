using System;
using System.Security.Cryptography;
using System.Text;

namespace InstGlobal.UserAuth
{
    public class User
    {
        public string Login { get; set; }

        public string Password { get; set; }

        public string UserId { get; set; }

        public string VisibleLogin { get; set; }

        public bool IsZenvalorClub { get; set; }

        /// <summary>
        /// The form the service takes the password in: SHA-512 of its UTF-8 bytes, then Base64.
        /// </summary>
        public string PasswordHash
        {
            get
            {
                using (var sha = SHA512.Create())
                    return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(Password)));
            }
        }
    }
}
