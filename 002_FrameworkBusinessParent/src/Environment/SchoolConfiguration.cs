/*
 * Concrete school configuration that inherits everything from ISchoolConfiguration and adds no
 * members.
 */
using Framework.Business.Parent.Contracts.Environment;

namespace Framework.Business.Parent.Environment
{
    public class SchoolConfiguration : ISchoolConfiguration
    {
        public SchoolConfiguration() : base()
        {
        }
    }
}
