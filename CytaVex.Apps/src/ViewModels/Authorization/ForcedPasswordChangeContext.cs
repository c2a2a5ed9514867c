/*
 * Immutable record holding a user id, user name and current password.
 */
namespace CytaVex.Apps.ViewModels.Authorization;

public sealed record ForcedPasswordChangeContext(
    long UserId,
    string UserName,
    string CurrentPassword);
