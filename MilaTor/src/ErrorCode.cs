namespace MilaTor
{
    /// <summary>
    /// Error codes a sign-in attempt can report back to the login page.
    /// </summary>
    public enum ErrorCode
    {
        UsernameNotValid,
        PasswordNotValid,
        NoNotifications
    }
}
