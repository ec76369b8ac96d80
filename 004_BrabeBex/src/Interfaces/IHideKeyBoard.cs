namespace BrabeBex
{
    /// <summary>
    /// Closes the platform's on-screen keyboard.
    /// </summary>
    public interface IHideKeyBoard
    {
        void DismissKeyboard();
    }
}
