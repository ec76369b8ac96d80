/*
 * App environment contract: async init and reset, a valid-selection check, and the selected
 * account, school configuration and school details, raising property change notifications.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Framework.Business.Entities.Environment;
using Framework.WebServices.Models.WebServices.Administration.School;

namespace Framework.Business.Contracts.Environment
{
    public interface IAppEnvironmentBase : INotifyPropertyChanged
    {
        Task InitAsync();
        Task ResetAsync();
        bool HasValidSelectedAccount();
        ISchoolConfigurationBase SchoolConfiguration { get; }
        Account SelectedAccount { get; }
        SchoolDTO SelectedSchoolDetails { get; }
    }
}
