namespace BrabeBex.Presentation
{
    /// <summary>
    /// Body of api/v1/mcas/user/saveUserAccountSettings for a password change.
    /// </summary>
    public class UpdatePasswordModel
    {
        public string currentPassword { get; set; }
        public string newPassword { get; set; }
    }
}
