namespace BrabeBex
{
    /// <summary>
    /// Reads and sets the screen brightness (0 to 1), raised while a barcode is shown.
    /// </summary>
    public interface IBrightnessService
    {
        float GetBrightness();
        void SetBrightness(float brightness);
    }
}
