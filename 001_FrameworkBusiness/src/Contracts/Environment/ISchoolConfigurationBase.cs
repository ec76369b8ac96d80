namespace Framework.Business.Contracts.Environment
{
    /// <summary>
    /// Base of the per-app school configuration types; a class despite its I-prefix name.
    /// </summary>
    public class ISchoolConfigurationBase
    {
    }
}
