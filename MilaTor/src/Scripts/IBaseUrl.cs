namespace MilaTor.Scripts
{
    /// <summary>
    /// Returns the base URL string for the platform.
    /// </summary>
    public interface IBaseUrl
    {
        string Get();
    }
}
