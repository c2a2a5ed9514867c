using System.Security.Cryptography;
using CytaVex.Roles.Dto;
using CytaVex.Users.Dto;
using CytaVex.Domain;
using CytaVex.Repositories.Authentication;
using CytaVex.Repositories.Authentication.Dto;

namespace CytaVex.Users
{
    public enum PasswordVerdict
    {
        /// <summary>
        /// The only verdict that accepts the password. Every other member names the reason it is
        /// refused.
        /// </summary>
        Ok,

        /// <summary>Shorter than the minimum length.</summary>
        TooShort,

        /// <summary>Longer than the maximum length.</summary>
        TooLong,

        /// <summary>
        /// The password equals the user name.
        /// </summary>
        SameAsUserName,

        /// <summary>A widely used starter password, never acceptable on its own.</summary>
        KnownDefault,

        /// <summary>The new password is the one already in use.</summary>
        Unchanged
    }
}
