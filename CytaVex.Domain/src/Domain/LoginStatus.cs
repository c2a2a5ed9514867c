/*
 * Success is value 0, so a default LoginStatus reads as Success.
 */
namespace CytaVex.Domain;

public enum LoginStatus
{
    Success,
    InvalidUserNameOrPassword,
    UserIsNotActive,
    UserEmailIsNotConfirmed,
    LockedOut,
    UnknownExternalLogin
}
