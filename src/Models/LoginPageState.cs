namespace ZalsaTor.Models;

/// <summary>
/// Which panel the login page shows: the credentials, the contact-method choice, or the wait
/// while the login finishes.
/// </summary>
public enum LoginPageState
{
    Credentials,
    ContactMethodSelection,
    Connecting
}
