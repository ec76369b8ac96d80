/*
 * Holds the state every app environment shares: the school configuration fixed at construction,
 * the selected school's details set by subclasses, and the selected account, which is fetched from
 * the account store on every read rather than cached. Subclasses raise change notifications
 * through OnPropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Framework.Business.Contracts.Environment;
using Framework.Business.Entities.Environment;
using Framework.WebServices.Models.WebServices.Administration.School;

namespace Framework.Business.Environment
{
    /// <summary>
    /// Shared app state: the selected account from the account store and the selected school's
    /// details; derived environments fill in sign-in and refresh.
    /// </summary>
    public abstract class AppEnvironmentBase : IAppEnvironmentBase
    {
        private readonly IAccountStoreBase<Account> _accountStore;

        protected AppEnvironmentBase(IAccountStoreBase<Account> accountStore, ISchoolConfigurationBase schoolConfiguration)
        {
            _accountStore = accountStore;
            SchoolConfiguration = schoolConfiguration;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ISchoolConfigurationBase SchoolConfiguration { get; }

        /// <summary>
        /// Each read goes back to the store, so a selection changed there shows here at once.
        /// </summary>
        public Account SelectedAccount => GetSelectedAccount();

        public SchoolDTO SelectedSchoolDetails { get; protected set; }

        public abstract Task InitAsync();

        public abstract Task ResetAsync();

        public abstract bool HasValidSelectedAccount();

        protected Account GetSelectedAccount()
        {
            return _accountStore.GetSelectedAccount();
        }

        /// <summary>
        /// With no argument, CallerMemberName passes the calling member's name, so a setter can
        /// call this with no arguments.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
