using System;
using System.Security.Claims;
using CytaVex.Authorization.Users;
using CytaVex.Domain;

namespace CytaVex.Authorization
{
    /// <summary>Mutable session state (legacy "session" ambient state).</summary>
    public sealed class AppSessionState : IAppSession
    {
        /// <summary>User number.</summary>
        public long? UserId { get; set; }

        /// <summary>Tenant number.</summary>
        public int? TenantId { get; set; }

        /// <summary>The current company.</summary>
        public Guid? CompanyId { get; set; }

        /// <summary>The signed-in user.</summary>
        public User? CurrentUser { get; set; }

        /// <summary>Resets the state.</summary>
        public void Clear()
        {
            // All four fields are reset together so no user, tenant or company value outlives the
            // session it belonged to.
            UserId = null;
            TenantId = null;
            CurrentUser = null;
            CompanyId = null;
        }
    }

    /// <summary>Ambient session state.</summary>
    public static class AppSession
    {
        /// <summary>Gets the session state (never <c>null</c>).</summary>
        public static IAppSession State { get; } = new AppSessionState();

        /// <summary>User number.</summary>
        public static long? UserId
        {
            // Every static accessor goes through the one shared State instance, so all callers in
            // the process see and change the same values.
            get => State.UserId;
            set => State.UserId = value;
        }

        /// <summary>Tenant number.</summary>
        public static int? TenantId
        {
            get => State.TenantId;
            set => State.TenantId = value;
        }

        /// <summary>The current user.</summary>
        public static User? CurrentUser
        {
            get => State.CurrentUser;
            set => State.CurrentUser = value;
        }

        /// <summary>The current company.</summary>
        public static Guid? CompanyId
        {
            get => State.CompanyId;
            set => State.CompanyId = value;
        }
    }
}
