/*
 * Describes the parent app's environment: a two-step sign-in, switching between students and
 * accounts, signing out, and refreshing school and user details. It also exposes the currently
 * selected profile, user, students and school data. It raises property-change notifications so
 * that bound views can follow changes to these values.
 */
using Framework.Business.Contracts.Environment;
using Framework.Business.Entities.Environment;
using Framework.Business.Parent.Entities.Environment;
using Framework.WebServices.Models.Authentication;
using Framework.WebServices.Models.WebServices.MCAS.User;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Framework.Business.Parent.Contracts.Environment
{
    public interface IAppEnvironment : IAppEnvironmentBase, INotifyPropertyChanged
    {
        Task<StartSignInResult> StartSignInAsync(string email, string password, bool isHashedPassword = false);

        /// <summary>
        /// Takes the result of StartSignInAsync together with the contact and school picked from
        /// its AvailableContacts.
        /// </summary>
        Task CompleteSignInAsync(StartSignInResult startSignInResult, int contactId, string schoolId);

        Task<IEnumerable<GroupedStudentCollection>> GetSwitchStudentSelectionList();

        Task SwitchStudentAsync(AccountProfile accountProfile);

        Task<IEnumerable<SelectAccountModel>> GetSwitchAccountSelectionList();

        Task SwitchAccountAsync(Account account, LinkedContact linkedContact);

        Task SignOutAsync(Account account);

        Task RefreshSelectedSchoolDetailsAsync();

        Task UpdateDetailsAsync(ServiceToken serviceToken = null);

        IServiceTokenProvider ServiceTokenProvider { get; }

        ISchoolConfiguration SchoolConfiguration { get; }

        AccountProfile SelectedAccountProfile { get; }

        MCASUserDTO SelectedUserDetails { get; }

        MCASStudentDTO SelectedStudentDetails { get; }

        IEnumerable<MCASStudentDTO> SelectedUserStudents { get; }

        /// <summary>
        /// Raw JSON counterparts of the typed selected student details and of the school details.
        /// </summary>
        JObject SelectedStudentDetailsJObject { get; }

        JObject SelectedSchoolDetailsJObject { get; }
    }
}
