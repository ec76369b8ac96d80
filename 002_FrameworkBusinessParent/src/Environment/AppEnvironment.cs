/*
 * Keeps the parent user's stored accounts and the selected contact, student and school. It handles
 * sign-in, switching student or account, sign-out and reset, and it reloads the selected details
 * from the web services. Each path that changes the selection writes it to the account store first
 * and then calls UpdateDetailsAsync. That method checks the profile against the token's linked
 * accounts, loads user and student details through UpdateSelectedAccountAsync, fetches the school
 * details and raises change notifications. When the selected profile can no longer be found, the
 * account is force removed from the store and a specific exception is thrown. Public methods log
 * their failures and rethrow, with student photos blanked out of any user payload attached to the
 * log.
 */
using AsyncAwaitBestPractices;
using Framework.Business.Entities.Environment;
using Framework.Business.Environment;
using Framework.Business.Parent.Contracts.DataServices;
using Framework.Business.Parent.Contracts.Environment;
using Framework.Business.Parent.Entities.Environment;
using Framework.Business.Parent.Exceptions.Environment;
using Framework.Business.Exceptions.Environment;
using Framework.Logging.Contracts;
using Framework.Persistence.Contracts.Persistence;
using Framework.WebServices.Contracts.WebServices.Administration.School;
using Framework.WebServices.Models.Authentication;
using Framework.WebServices.Models.WebServices.MCAS.User;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Framework.WebServices.Enums;
using Framework.Business.Contracts.Environment;
using Framework.WebServices.Models.WebServices.Administration.School;

namespace Framework.Business.Parent.Environment
{
    /// <summary>
    /// Holds the selected contact, student and school as properties that raise change
    /// notifications, loaded from the account store's current selection.
    /// </summary>
    public class AppEnvironment : AppEnvironmentBase, IAppEnvironment
    {
        private readonly IUserDataService _userDataService;
        private readonly ISchoolWebServices _schoolWebServices;
        private readonly IPersistenceService _persistenceService;
        private readonly IBaseAddressStore _baseAddressStore;
        /// <summary>
        /// Scoped to this class in the constructor, so every entry logged through it carries the
        /// AppEnvironment source context.
        /// </summary>
        private ILogger _logger;

        public IServiceTokenProvider ServiceTokenProvider { get; }
        private IAccountStore AccountStore { get; }
        /// <summary>
        /// Hides the base property with the same instance the base constructor receives, exposed
        /// here as the more specific interface.
        /// </summary>
        public new ISchoolConfiguration SchoolConfiguration { get; }

        /// <summary>
        /// Computed from the store on every read rather than cached, so it reflects the latest
        /// SetSelectedAccountProfile call as soon as it is made.
        /// </summary>
        public AccountProfile SelectedAccountProfile => AccountStore.GetSelectedAccountProfile(GetSelectedAccount());

        /// <summary>
        /// These three are set only by UpdateSelectedAccountAsync, which clears them at the start
        /// of each load.
        /// </summary>
        public MCASUserDTO SelectedUserDetails { get; private set; }
        public MCASStudentDTO SelectedStudentDetails { get; private set; }
        public IEnumerable<MCASStudentDTO> SelectedUserStudents { get; private set; }

        /// <summary>
        /// Raw JSON of the selected student and of the selected school, kept beside the DTOs so
        /// every property in the payload stays reachable, including any the DTOs don't map.
        /// </summary>
        public JObject SelectedStudentDetailsJObject { get; private set; }
        public JObject SelectedSchoolDetailsJObject { get; private set; }

        public AppEnvironment(
            IAccountStore accountStore,
            IServiceTokenProvider serviceTokenProvider,
            ISchoolConfiguration schoolConfiguration,
            IUserDataService UserDataService,
            ISchoolWebServices schoolWebServices,
            IPersistenceService persistenceService,
            IBaseAddressStore baseAddressStore,
            IAppLogger appLogger
            ) : base(accountStore, schoolConfiguration)
        {
            ServiceTokenProvider = serviceTokenProvider;
            AccountStore = accountStore;
            SchoolConfiguration = schoolConfiguration;
            _userDataService = UserDataService;
            _schoolWebServices = schoolWebServices;
            _persistenceService = persistenceService;
            _baseAddressStore = baseAddressStore;
            _logger = appLogger.Logger.ForContext<AppEnvironment>();
        }

        /// <summary>
        /// Does nothing when the store holds no accounts. Otherwise it reloads details for the
        /// stored selection and then records a login activity for the selected contact and student.
        /// </summary>
        public override async Task InitAsync()
        {
            try
            {
                if (AccountStore.GetAccounts().Any())
                {
                    await UpdateDetailsAsync();

                    var token = await ServiceTokenProvider.GetTokenAsync();
                    // The activity call is not awaited. SafeFireAndForget sends any exception to
                    // the handler, which only logs it, so InitAsync neither waits for nor fails
                    // because of this call.
                    _userDataService
                        .SaveUserActivityAsync(SelectedAccountProfile.ContactId, SelectedAccountProfile.StudentId, MCASUserActivityType.UserLogin, token)
                        .SafeFireAndForget(ex => {
                            _logger.Error(ex, "SaveUserActivityAsync() - unhandled exception");
                        });
                }
                
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "InitAsync() failed");
                throw;
            }
        }

        /// <summary>
        /// Runs synchronously and returns a completed task. GetSwitchAccountSelectionList also
        /// calls it when every stored account has been dropped.
        /// </summary>
        public override Task ResetAsync()
        {
            try
            {
                _persistenceService.Clear();
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "ResetAsync() failed");
                throw;
            }
        }

        public override bool HasValidSelectedAccount()
        {
            return AccountStore.HasSelectedAccount();
        }

        /// <summary>
        /// Authenticates with the credentials and keeps only the contacts that have students. When
        /// exactly one such contact exists, sign-in is completed at once; otherwise the caller
        /// picks a contact and calls CompleteSignInAsync with the returned result.
        /// </summary>
        public async Task<StartSignInResult> StartSignInAsync(string email, string password, bool isHashedPassword = false)
        {
            try
            {
                var serviceToken = await ServiceTokenProvider.GetTokenAsync(email, password, isHashedPassword);
                var details = await _userDataService.GetUserDetailsCollectionAsync(serviceToken);
                // This is a deferred query, so the Any, Count and First calls below each evaluate
                // it again over the fetched details.
                var contactsWithAtLeastOneStudent = details.Where(u => u.Students.Any());

                if (!contactsWithAtLeastOneStudent.Any())
                {
                    // No contact with a student means sign-in stops here; no account has been
                    // added to the store yet at this point.
                    var exception = new Exceptions.Environment.AccountWithStudentNotFoundException();
                    Log.Logger.Error(exception, "StartSignInAsync failed as there are no students assigned... {@UserDetails}", details);
                    throw exception;
                }

                // Example: details holding contact 5 with two students at school S1, plus contact
                // 6 with none, leave one contact. Sign-in is then completed with contact 5 and
                // school S1, the school of its first student.
                if (contactsWithAtLeastOneStudent.Count() == 1)
                {
                    var contact = contactsWithAtLeastOneStudent.First();
                    var result = new StartSignInResult(serviceToken, contactsWithAtLeastOneStudent);
                    await CompleteSignInAsync(result, contact.UserID, contact.Students.First().SchoolID);
                }

                return new StartSignInResult(serviceToken, contactsWithAtLeastOneStudent);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "StartSignInAsync() failed");
                throw;
            }
        }

        /// <summary>
        /// contactId and schoolId must match a contact in AvailableContacts whose first student
        /// belongs to that school; otherwise First throws and nothing further runs after the
        /// account is added.
        /// </summary>
        public async Task CompleteSignInAsync(StartSignInResult startSignInResult, int contactId, string schoolId)
        {
            try
            {
                // Create account...
                var account = new Account(startSignInResult.ServiceToken.Username, startSignInResult.ServiceToken.Password, true, UserType.Parent);
                // The account is stored before the contact lookup, so it stays in the store even
                // if the lookup below throws.
                AccountStore.AddAccount(account);

                var selectedContact = startSignInResult.AvailableContacts.First(u => u.UserID == contactId && u.Students.First().SchoolID == schoolId);
                // A contact's first student becomes the selected student, and its school is the
                // profile's school.
                var student = selectedContact.Students.First();
                var accountProfile = new AccountProfile(account.Username, student.SchoolID, selectedContact.UserID, student.ID);

                // The account and profile must be selected before UpdateDetailsAsync, because that
                // method reads SelectedAccountProfile to choose what to load.
                AccountStore.SetSelectedAccount(account);
                AccountStore.SetSelectedAccountProfile(account, accountProfile);

                await UpdateDetailsAsync();

                // The login activity is sent with the sign-in token without awaiting it; failures
                // are only logged.
                _userDataService
                    .SaveUserActivityAsync(accountProfile.ContactId, accountProfile.StudentId, MCASUserActivityType.UserLogin, startSignInResult.ServiceToken)
                    .SafeFireAndForget(ex => {
                        _logger.Error(ex, "SaveUserActivityAsync() - unhandled exception");
                    });

            }
            catch (Exception ex)
            {
                _logger.Error(ex, "CompleteSignInAsync() failed");
                throw;
            }

        }

        /// <summary>
        /// Builds the student picker from every contact on the current login, grouping students by
        /// school and merging students shared by several contacts into one entry with all their
        /// contacts.
        /// </summary>
        public async Task<IEnumerable<GroupedStudentCollection>> GetSwitchStudentSelectionList()
        {
            // Declared outside the try so the catch can attach whatever was fetched to the error
            // log. It is still null if the failure came before the fetch.
            List<MCASUserDTO> userDetailsCollection = null;

            try
            {
                var token = await ServiceTokenProvider.GetTokenAsync(true);
                userDetailsCollection = (await _userDataService.GetUserDetailsCollectionAsync(token)).ToList();
                var selectedProfile = AccountStore.GetSelectedAccountProfile(SelectedAccount);
                var selectedContact = userDetailsCollection.FirstOrDefault(u => u.UserID == selectedProfile.ContactId);
                // Keyed by SchoolID, so each school appears once whatever the number of contacts
                // linked to it.
                var groupedStudents = new Dictionary<string, GroupedStudentCollection>();

                foreach (var details in userDetailsCollection)
                {
                    foreach (var studentDetails in details.Students)
                    {
                        // Make sure a collection exists for this school
                        if (!groupedStudents.Keys.Contains(studentDetails.SchoolID))
                        {
                            groupedStudents[studentDetails.SchoolID] = new GroupedStudentCollection(studentDetails.SchoolID, studentDetails.SchoolName);
                        }

                        var students = groupedStudents[studentDetails.SchoolID];
                        // A student is added to a school's group only once. Example: contacts A
                        // and B both linked to student 7 at school S1 give one S1 group holding
                        // student 7, with two contacts in its Contacts list.
                        var student = students.FirstOrDefault(s => s.StudentId == studentDetails.ID);

                        if (student == null)
                        {
                            // Current means the same student id, school and contact as the
                            // selected profile. A shared student therefore counts as current only
                            // when it is first added by the selected contact, and stays not
                            // current when another contact's entry created it.
                            var isCurrent = (studentDetails.ID == selectedProfile.StudentId) && (details.UserID == selectedContact.UserID) && (studentDetails.SchoolID == selectedProfile.SchoolId);
                            student = new GroupedStudent(studentDetails.ID, studentDetails.PreferredFullName, studentDetails.StudentPhoto, isCurrent);
                            students.Add(student);
                        }

                        // Runs for both new and existing entries, so each contact-student pairing
                        // adds one contact line.
                        student.Contacts.Add(new GroupedStudentContact(details.FullName, studentDetails.SchoolID, details.UserID, details.UserEmail));
                    }
                }

                var studentCollections = new List<GroupedStudentCollection>();

                // Set requires profile switch
                foreach (var studentCollection in groupedStudents)
                {
                    foreach (var student in studentCollection.Value)
                    {
                        var ssd = selectedContact.Students.FirstOrDefault(s => s.ID == student.StudentId);
                        // A student needs a profile switch when the selected contact has no
                        // student with that id, or when the group's school differs from the school
                        // of the selected contact's first student. Example: the selected contact
                        // has students at S1, so student 9 at S2 is flagged and students under S1
                        // are not.
                        if (ssd == null || studentCollection.Key.Equals(selectedContact.Students.First().SchoolID) == false)
                        {
                            student.RequiresProfileSwitch = true;
                        }
                    }
                    studentCollections.Add(studentCollection.Value);
                }

                return studentCollections;
            }
            catch (Exception ex)
            {
                // The list overload also copes with a null collection and returns the logger
                // unchanged.
                LogUserDetailsCollection(_logger, userDetailsCollection).Error(ex, "GetSwitchStudentSelectionList() failed");
                throw;
            }
        }

        /// <summary>
        /// Replaces the profile on the currently selected account and reloads. It has no catch of
        /// its own; failures are logged inside UpdateDetailsAsync and then surface to the caller.
        /// </summary>
        public async Task SwitchStudentAsync(AccountProfile accountProfile)
        {
            AccountStore.SetSelectedAccountProfile(SelectedAccount, accountProfile);
            await UpdateDetailsAsync();
        }

        /// <summary>
        /// Checks every stored account against the service and builds one entry per usable account.
        /// Unusable non-selected accounts are removed and skipped; an unusable selected account is
        /// force removed and ends the call with SelectedUserNotAvailableException.
        /// </summary>
        public async Task<IEnumerable<SelectAccountModel>> GetSwitchAccountSelectionList()
        {
            // All Available accounts for switch
            try
            {
                var items = new List<SelectAccountModel>();

                foreach (var account in AccountStore.GetAccounts())
                {
                    ServiceToken accountToken = null;
                    var accountProfile = AccountStore.GetSelectedAccountProfile(account);

                    try
                    {
                        // A token failure is handled per account, so one bad account doesn't stop
                        // the others from being listed unless it is the selected one.
                        accountToken = await ServiceTokenProvider.GetTokenAsync(account, accountProfile, true);
                    }
                    catch (Exception ex)
                    {
                        if(account.Username.Equals(AccountStore.GetSelectedAccount().Username))
                        {
                            _logger.Error(ex, $"GetSwitchAccountSelectionList - Can't get token for selected account, account with {{Email}} will be FORCE REMOVED", account.Username);
                            AccountStore.ForceRemoveAccount(account);
                            // This exception leaves the loop; the outer catch logs it again and
                            // rethrows it.
                            throw new Exceptions.Environment.SelectedUserNotAvailableException();
                        }

                        _logger.Error(ex, $"GetSwitchAccountSelectionList - Can't get token, account with {{Email}} will be removed", account.Username);
                        AccountStore.RemoveAccount(account);
                        continue;
                    }

                    var userDetailsCollection = (await _userDataService.GetUserDetailsCollectionAsync(accountToken)).ToList();

                    // No user detail no account
                    if (account.Username.Equals(AccountStore.GetSelectedAccount().Username))
                    {
                        // For the selected account, the details must still contain a contact with
                        // the selected profile's contact id, at least one student, and a first
                        // student at the profile's school.
                        if (userDetailsCollection.FirstOrDefault(u => u.UserID == AccountStore.GetSelectedAccountProfile(null).ContactId && u.Students.Any() && u.Students.First().SchoolID == AccountStore.GetSelectedAccountProfile(null).SchoolId) == null)
                        {
                            LogUserDetailsCollection(_logger, userDetailsCollection).Error($"GetSwitchAccountSelectionList - Selected Profile not exists, account with {{Email}} will be FORCE REMOVED", account.Username);
                            AccountStore.ForceRemoveAccount(account);
                            throw new Exceptions.Environment.SelectedUserNotAvailableException();
                        }
                    }
                    else if (!userDetailsCollection.Any())
                    {
                        LogUserDetailsCollection(_logger, userDetailsCollection).Error($"GetSwitchAccountSelectionList - GetUserDetails returned empty list, account with {{Email}} will be removed", account.Username);
                        AccountStore.RemoveAccount(account);
                        continue;
                    }

                    var contacts = new List<SelectAccountContactModel>();
                    foreach (var user in userDetailsCollection)
                    {
                        // A contact with no students is left out of the list. If that contact is
                        // the account's own profile contact, the account is removed and the whole
                        // call fails.
                        var student = user.Students.FirstOrDefault();
                        if (student == null)
                        {
                            if (user.UserID == accountProfile.ContactId)
                            {
                                LogUserDetailsCollection(_logger, userDetailsCollection).Error($"GetSwitchAccountSelectionList - Selected Profile for this account doesn't have any students, account with {{Email}} will be removed", account.Username);
                                AccountStore.RemoveAccount(account);
                                throw new Exceptions.Environment.SelectedUserNotAvailableException();
                            }
                        }
                        else
                        {
                            contacts.Add(new SelectAccountContactModel(student.SchoolID, user.UserID, user.FullName));
                        }
                    }

                    // Requires a contact whose id and first-student school match the account's
                    // profile; without one, First throws and the outer catch logs and rethrows.
                    var currentUser = userDetailsCollection.First(u => u.UserID == accountProfile.ContactId && accountProfile.SchoolId == u.Students.First().SchoolID);
                    items.Add(new SelectAccountModel(account, currentUser.FullName, contacts));
                }

                // Reached when every account was removed in the loop. The persistence reset clears
                // stored state and an empty list is returned.
                if (!items.Any())
                {
                    _logger.Error("GetSwitchAccountSelectionList - There are no valid accounts available, all accounts will be removed");
                    await ResetAsync();
                }

                return items;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetSwitchAccountSelectionList() failed");
                throw;
            }
        }

        /// <summary>
        /// Gets a token for the chosen linked contact and confirms that the contact is among the
        /// token's linked accounts and still has a student at the school. Only then is the
        /// selection written and the details reloaded.
        /// </summary>
        public async Task SwitchAccountAsync(Account account, LinkedContact linkedContact)
        {
            try
            {
                var serviceToken = await ServiceTokenProvider.GetTokenAsync(account, linkedContact, true);

                // ContactID is compared as a string, so linked contact UserId 42 matches a linked
                // account whose ContactID is "42" at the same SchoolID.
                if(serviceToken.AuthenticationToken.LinkedAccounts.FirstOrDefault(a => a.SchoolID == linkedContact.SchoolId && a.ContactID == linkedContact.UserId.ToString()) == null)
                {
                    _logger.Error($"SwitchAccountAsync - Selected profile does not exists in token linked profiles, account with {{Email}} will be FORCE REMOVED", account.Username);
                    AccountStore.ForceRemoveAccount(account);
                    throw new Exceptions.Environment.AccountProfileNotExistsException();
                }

                var details = await _userDataService.GetUserDetailsCollectionAsync(serviceToken);

                // The contact must have at least one student, and its first student must belong to
                // the requested school.
                var contact = details.FirstOrDefault(u => u.UserID == linkedContact.UserId && u.Students.Any() && u.Students.First().SchoolID.Equals(linkedContact.SchoolId));
                if (contact == null)
                {
                    LogUserDetailsCollection(_logger, details.ToList()).Error($"SwitchAccountAsync - Selected contact {{Email}} is not available, may be deleted or no linked student available", account.Username);
                    // Unlike the linked-account check above, this failure leaves the account in
                    // the store.
                    throw new Exceptions.Environment.SwitchAccountException(account, linkedContact, "Selected contact is not available, may be deleted or no linked student available.");
                }

                var student = contact.Students.First();
                var accountProfile = new AccountProfile(account.Username, linkedContact.SchoolId, linkedContact.UserId, student.ID);

                // The store is written only after both checks pass. The token is passed on, so
                // UpdateDetailsAsync skips building its own.
                AccountStore.SetSelectedAccount(account);
                AccountStore.SetSelectedAccountProfile(account, accountProfile);
                await UpdateDetailsAsync(serviceToken);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "SwitchAccountAsync() failed");
                throw;
            }
        }

        /// <summary>
        /// Only removes the account from the store; the selected details and properties are not
        /// reloaded here.
        /// </summary>
        public Task SignOutAsync(Account account)
        {
            try
            {
                AccountStore.RemoveAccount(account);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "SignOutAsync() failed");
                throw;
            }
        }

        /// <summary>
        /// Reloads only the school details for the selected profile and raises notifications just
        /// for the two school properties.
        /// </summary>
        public async Task RefreshSelectedSchoolDetailsAsync()
        {
            try
            {
                var serviceToken = await ServiceTokenProvider.GetTokenAsync();
                // Uses the same two-argument base address lookup as the school call in
                // UpdateDetailsAsync.
                var schoolBaseAddress = await _baseAddressStore.GetBaseAddressAsync(SelectedAccountProfile.SchoolId, UserType.Parent);
                var schoolToken = new ServiceToken(serviceToken, SelectedAccountProfile.SchoolId, schoolBaseAddress, SelectedAccountProfile.ContactId);

                var details = await _schoolWebServices.GetSchoolDetailAsStringAsync(schoolToken);
                SelectedSchoolDetails = JsonConvert.DeserializeObject<SchoolDTO>(details);
                // The ID comes from the token's SchoolId and replaces whatever ID the JSON
                // carried.
                SelectedSchoolDetails.ID = serviceToken.SchoolId;
                SelectedSchoolDetailsJObject = JObject.Parse(details);

                OnPropertyChanged(nameof(SelectedSchoolDetails));
                OnPropertyChanged(nameof(SelectedSchoolDetailsJObject));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "RefreshSelectedSchoolDetailsAsync() failed");
                throw;
            }
        }

        /// <summary>
        /// Reloads everything for the current selection. With no token given, it gets one and wraps
        /// it with the selected school, a base address from the three-argument lookup and the
        /// selected contact. A caller-supplied token is used as it is.
        /// </summary>
        public async Task UpdateDetailsAsync(ServiceToken serviceToken = null)
        {
            try
            {
                if (serviceToken == null)
                {
                    serviceToken = await ServiceTokenProvider.GetTokenAsync(true);
                    var schoolBaseAddressSecure = await _baseAddressStore.GetBaseAddressAsync(SelectedAccountProfile.SchoolId, UserType.Parent, true);
                    serviceToken = new ServiceToken(serviceToken, SelectedAccountProfile.SchoolId, schoolBaseAddressSecure, SelectedAccountProfile.ContactId);
                }

                // When the token no longer lists the selected school and contact as a linked
                // account, the selected account is force removed and
                // AccountProfileNotExistsException is thrown before anything is loaded.
                if (serviceToken.AuthenticationToken.LinkedAccounts.FirstOrDefault(a => a.SchoolID == SelectedAccountProfile.SchoolId && a.ContactID == SelectedAccountProfile.ContactId.ToString()) == null)
                {
                    AccountStore.ForceRemoveAccount(SelectedAccount);
                    throw new Exceptions.Environment.AccountProfileNotExistsException();
                }

                // User and student details load first. If they fail, the school details and all
                // notifications are skipped.
                await UpdateSelectedAccountAsync(serviceToken);

                // The school call gets its own token, built from the two-argument base address
                // lookup.
                var schoolBaseAddress = await _baseAddressStore.GetBaseAddressAsync(SelectedAccountProfile.SchoolId, UserType.Parent);
                var schoolToken = new ServiceToken(serviceToken, SelectedAccountProfile.SchoolId, schoolBaseAddress, SelectedAccountProfile.ContactId);
                var details = await _schoolWebServices.GetSchoolDetailAsStringAsync(schoolToken);

                SelectedSchoolDetails = JsonConvert.DeserializeObject<SchoolDTO>(details);
                SelectedSchoolDetails.ID = serviceToken.SchoolId;
                SelectedSchoolDetailsJObject = JObject.Parse(details);

                // Notifications are raised only after every load has succeeded, all together, so
                // listeners never see a half-updated selection reported.
                OnPropertyChanged(nameof(SelectedAccount));
                OnPropertyChanged(nameof(SelectedAccountProfile));
                OnPropertyChanged(nameof(SelectedUserDetails));
                OnPropertyChanged(nameof(SelectedStudentDetails));
                OnPropertyChanged(nameof(SelectedSchoolDetails));
                OnPropertyChanged(nameof(SelectedUserStudents));
                OnPropertyChanged(nameof(SelectedStudentDetailsJObject));
                OnPropertyChanged(nameof(SelectedSchoolDetailsJObject));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "UpdateDetailsAsync() failed");
                throw;
            }
        }

        /// <summary>
        /// Finds the selected contact in the user details payload and loads its contact DTO,
        /// selected student DTO, student JObject and student list. A missing contact or student
        /// force removes the selected account and throws.
        /// </summary>
        private async Task UpdateSelectedAccountAsync(ServiceToken serviceToken)
        {
            // Kept outside the try so both the catch and the checks after it can attach the raw
            // payload to the log.
            var userDetailsCollectionStr = "";

            try
            {
                // Cleared first, so an early break or a match that never happens leaves nulls, and
                // the checks after the try turn those nulls into exceptions.
                SelectedUserDetails = null;
                SelectedStudentDetails = null;
                SelectedStudentDetailsJObject = null;
                SelectedUserStudents = null;
                JObject userDetailsJObject = null;

                userDetailsCollectionStr = await _userDataService.GetUserDetailsCollectionAsStringAsync(serviceToken);

                // The typed list only supplies SelectedUserStudents. Contacts without students are
                // dropped so that every remaining entry has a first student for the lookup below.
                var userDetailsCollection = JsonConvert.DeserializeObject<IEnumerable<MCASUserDTO>>(userDetailsCollectionStr).ToList();
                //If contact does not have have any student then remove from collection
                userDetailsCollection.RemoveAll(u => !u.Students.Any());

                // The raw JSON array is walked instead of the typed list, so the selected
                // student's JObject can be taken from the same payload.
                foreach (var userDetailsObject in JArray.Parse(userDetailsCollectionStr))
                {
                    userDetailsJObject = (JObject)userDetailsObject;
                    var userId = (int)userDetailsJObject.GetValue("UserID");
                    var studentsArray = (JArray)userDetailsJObject.GetValue("Students");

                    // A contact is identified by its UserID together with the SchoolID of its
                    // first student; contacts with no students are skipped.
                    var student = (JObject)studentsArray.FirstOrDefault();

                    if (student != null)
                    {
                        var schoolId = (string)student.GetValue("SchoolID");

                        if (userId == SelectedAccountProfile.ContactId && schoolId.Equals(SelectedAccountProfile.SchoolId))
                        {
                            SelectedUserDetails = JsonConvert.DeserializeObject<MCASUserDTO>(userDetailsJObject.ToString());

                            // Close if student not found
                            if (SelectedUserDetails.Students.FirstOrDefault(s => s.ID == SelectedAccountProfile.StudentId) == null)
                            {
                                break;
                            }

                            SelectedStudentDetails = SelectedUserDetails.Students.FirstOrDefault(s => s.ID == SelectedAccountProfile.StudentId);
                            // Finds the student object whose ID equals the profile's StudentId.
                            // Example: StudentId 7 picks the entry with "ID": 7 among that
                            // contact's students.
                            SelectedStudentDetailsJObject = (JObject)studentsArray.First(s => (int)((JObject)s).GetValue("ID") == SelectedAccountProfile.StudentId);
                            SelectedUserStudents = userDetailsCollection.First(u => u.UserID == userId && u.Students.First().SchoolID == schoolId).Students;
                            break; // Force exit as we are done with our task
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUserDetailsCollection(_logger, userDetailsCollectionStr).Error(ex, "UpdateSelectedAccountAsync failed");
                throw;
            }

            // No contact matched the profile's contact and school.
            if (SelectedUserDetails == null)
            {
                var exception = new Exceptions.Environment.SelectedUserNotAvailableException();
                LogUserDetailsCollection(_logger, userDetailsCollectionStr).Error(exception, "UpdateSelectedAccountAsync - Selected user is null, account with {Email} will be FORCE REMOVED", SelectedAccount.Username);
                AccountStore.ForceRemoveAccount(SelectedAccount);
                throw exception;
            }

            // The contact was found but not the student.
            if (SelectedStudentDetails == null)
            {
                var exception = new Exceptions.Environment.SelectedStudentNotAvailableException();
                LogUserDetailsCollection(_logger, userDetailsCollectionStr).Error(exception, "UpdateSelectedAccountAsync - Selected Student is null, account with {Email} will be FORCE REMOVED", SelectedAccount.Username);
                AccountStore.ForceRemoveAccount(SelectedAccount);
                throw exception;
            }
        }

        /// <summary>
        /// Returns a logger carrying the user payload as a Users property with every StudentPhoto
        /// set to null. An empty string or any failure in parsing or serializing returns the logger
        /// unchanged, so building the log context never replaces the error being logged.
        /// </summary>
        private ILogger LogUserDetailsCollection(ILogger logger, string userDetailsCollection)
        {
            try
            {
                if (string.IsNullOrEmpty(userDetailsCollection))
                {
                    return logger;
                }

                var userDtoCollection = JsonConvert.DeserializeObject<IEnumerable<MCASUserDTO>>(userDetailsCollection).ToList();
                foreach (var userDto in userDtoCollection)
                {
                    if (userDto.Students != null)
                    {
                        foreach (var studentDto in userDto.Students)
                        {
                            studentDto.StudentPhoto = null;
                        }
                    }
                }

                var sanitizedUserDetailsCollection = JsonConvert.SerializeObject(userDtoCollection);

                // Passing false for destructuring attaches the JSON text as a plain string
                // property.
                return logger.ForContext("Users", sanitizedUserDetailsCollection, false);
            }
            catch
            {
                return logger;
            }
        }

        /// <summary>
        /// Clears StudentPhoto on the objects in the given list themselves, so the caller's DTOs
        /// lose their photos after this call. A null list or any failure returns the logger
        /// unchanged.
        /// </summary>
        private ILogger LogUserDetailsCollection(ILogger logger, List<MCASUserDTO> users)
        {
            try
            {
                if (users == null)
                {
                    return logger;
                }

                foreach (var userDto in users)
                {
                    if (userDto.Students != null)
                    {
                        foreach (var studentDto in userDto.Students)
                        {
                            studentDto.StudentPhoto = null;
                        }
                    }
                }

                var sanitizedUserDetailsCollection = JsonConvert.SerializeObject(users);

                return logger.ForContext("Users", sanitizedUserDetailsCollection, false);
            }
            catch
            {
                return logger;
            }
        }
    }

}
