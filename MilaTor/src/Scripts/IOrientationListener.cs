namespace MilaTor.Scripts
{
    /// <summary>
    /// Each lock fixes the screen to one orientation until UnlockOrientation is called.
    /// </summary>
    public interface IOrientationListener
    {
        void LockLandscape();
        void LockPortrait();

        void UnlockOrientation();
    }
}
