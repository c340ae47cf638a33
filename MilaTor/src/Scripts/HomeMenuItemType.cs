namespace MilaTor.Scripts
{
    /// <summary>
    /// Holds one value for each menu entry; the entries come in the same order as these values.
    /// </summary>
    public enum HomeMenuItemType
    {
        COURSES,
        CONTACT,
        NEW_STUDENT,
        TECHNICAL,
        DOWNLOADS,
        PROFILE,
        LOGOUT
    }
}
