/*
 * A class, not an interface, that adds only a parameterless constructor to
 * ISchoolConfigurationBase.
 */
using Framework.Business.Contracts.Environment;

namespace Framework.Business.Parent.Contracts.Environment
{
    public class ISchoolConfiguration : ISchoolConfigurationBase
    {
        public ISchoolConfiguration() : base()
        {
        }
    }
}
