namespace BrabeBex.Interfaces
{
    /// <summary>
    /// The device's identity for push registration.
    /// </summary>
    public interface IDevice
    {
        string GetIdentifier();
    }

    /// <summary>
    /// The installed app's version as the platform reports it.
    /// </summary>
    public interface IVersionInfo
    {
        string GetVersion();
    }

    /// <summary>
    /// The platform's in-app review prompt.
    /// </summary>
    public interface IInAppReview
    {
        void LaunchReview();
    }
}
