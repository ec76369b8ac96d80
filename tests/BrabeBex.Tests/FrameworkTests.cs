/*
 * Exercises the parent business services resolved from the container that Services() builds,
 * calling them directly instead of going through the phone UI. The tests cover one- and two-step
 * sign-in, switching pupil and account, restart and reset, device registration, token caching and
 * base-address lookup. Each test takes a new provider, but accounts signed in through one provider
 * are seen by the next one's InitAsync. That persisted state is what the restart and reset test
 * depends on.
 */
using System;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;
using Framework.Business.Contracts.Environment;
using Framework.Business.Exceptions.Environment;
using Framework.Business.Parent.Contracts.Environment;
using Framework.Business.Parent.Entities.Environment;
using Framework.WebServices.Contracts.WebServices.Framework;
using Framework.WebServices.Enums;
using Framework.WebServices.Exceptions.Authentication;
using Framework.WebServices.Models.Authentication;
using Framework.WebServices.Models.WebServices.Framework.Device;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BrabeBex.Tests
{
    /// <summary>
    /// The framework's jobs through AddParentBusinessServices, as the app wires them, against the
    /// stand-in school server.
    /// </summary>
    public class FrameworkTests : TestBase
    {
        /// <summary>
        /// Only two accounts are used here, so any email other than Sarah, including an unknown
        /// one, gets Mark's password.
        /// </summary>
        private static string PasswordOf(string email) => email == Sarah ? SarahPassword : MarkPassword;

        /// <summary>
        /// StartSignInAsync alone completes sign-in when a single contact is offered. With several
        /// contacts, the first one is completed at its first pupil's school. The same environment
        /// is returned either way, so callers can go on using it.
        /// </summary>
        private static async Task<IAppEnvironment> SignInAsync(IServiceProvider services, string email)
        {
            var environment = services.GetRequiredService<IAppEnvironment>();
            var result = await environment.StartSignInAsync(email, PasswordOf(email));
            if (result.AvailableContacts.Count() > 1)
            {
                var contact = result.AvailableContacts.First();
                await environment.CompleteSignInAsync(result, contact.UserID, contact.Students.First().SchoolID);
            }
            return environment;
        }

        [Fact]
        public async Task SignInWithOneLinkedContactSelectsItsPupil()
        {
            // Mark has one linked contact, so selection happens inside StartSignInAsync: contact
            // 6102, pupil 8101.
            var environment = services().GetRequiredService<IAppEnvironment>();
            var result = await environment.StartSignInAsync(Mark, MarkPassword);

            Assert.Single(result.AvailableContacts);
            Assert.True(environment.HasValidSelectedAccount());
            Assert.Equal(6102, environment.SelectedAccountProfile.ContactId);
            Assert.Equal(8101, environment.SelectedStudentDetails.ID);
            Assert.Equal("Hillcrest Academy", environment.SelectedSchoolDetails.SchoolName);
        }

        [Fact]
        public async Task SignInWithSeveralContactsCompletesWithTheChosenProfile()
        {
            var environment = services().GetRequiredService<IAppEnvironment>();
            var result = await environment.StartSignInAsync(Sarah, SarahPassword);

            // The contact at the inactive school is not offered.
            Assert.Equal(new[] { 5001, 6101 }, result.AvailableContacts.Select(c => c.UserID).OrderBy(id => id));
            // With several contacts nothing is selected until CompleteSignInAsync names a contact
            // and a school.
            Assert.False(environment.HasValidSelectedAccount());

            await environment.CompleteSignInAsync(result, 6101, "200517");
            Assert.Equal(6101, environment.SelectedAccountProfile.ContactId);
            Assert.Equal("200517", environment.SelectedSchoolDetails.ID);
        }

        [Fact]
        public async Task WrongPasswordOrUnknownEmailIsRefused()
        {
            var environment = services().GetRequiredService<IAppEnvironment>();
            // A wrong password and an unknown email fail with the same exception type, and neither
            // leaves an account selected.
            await Assert.ThrowsAsync<InvalidCredentialException>(() => environment.StartSignInAsync(Mark, "wrong-password"));
            await Assert.ThrowsAsync<InvalidCredentialException>(() => environment.StartSignInAsync("nobody@example.com", MarkPassword));
            Assert.False(environment.HasValidSelectedAccount());
        }

        [Fact]
        public async Task SwitchPupilSelectsTheOtherChild()
        {
            var environment = await SignInAsync(services(), Sarah);
            // The selection list comes back grouped and is flattened. The pupil picked is neither
            // the current one nor one that needs a change of contact, so a plain
            // SwitchStudentAsync is enough.
            var students = (await environment.GetSwitchStudentSelectionList()).SelectMany(c => c).ToList();
            var other = students.First(s => !s.IsSelectedStudent && !s.RequiresProfileSwitch);

            // The new profile keeps the current school and contact and changes only the student
            // id.
            await environment.SwitchStudentAsync(new AccountProfile(Sarah, environment.SelectedAccountProfile.SchoolId, environment.SelectedAccountProfile.ContactId, other.StudentId));

            Assert.Equal(other.StudentId, environment.SelectedStudentDetails.ID);
            // Some listed pupil belongs to another contact and is marked as needing a profile
            // switch.
            Assert.Contains(students, s => s.RequiresProfileSwitch);
        }

        [Fact]
        public async Task SwitchAccountBetweenSignedInParents()
        {
            var provider = services();
            // Both parents sign in on the same provider; that is why the switch list offers two
            // accounts.
            await SignInAsync(provider, Mark);
            var environment = await SignInAsync(provider, Sarah);
            var accounts = (await environment.GetSwitchAccountSelectionList()).ToList();
            Assert.Equal(2, accounts.Count);

            var mark = accounts.Single(a => a.Account.Username == Mark);
            // Switching names the target account and the linked contact to select within it, here
            // contact 6102 at school 200517.
            await environment.SwitchAccountAsync(mark.Account, new LinkedContact("200517", 6102));

            Assert.Equal(Mark, environment.SelectedAccount.Username);
            Assert.Equal(6102, environment.SelectedUserDetails.UserID);
        }

        [Fact]
        public async Task DetailsAreRefreshedAtTheNextStartAndResetForgetsTheAccounts()
        {
            await SignInAsync(services(), Mark);

            // A second provider stands for an app restart: InitAsync reloads the stored selection
            // and refreshes the user and pupil details from the server.
            var restarted = services().GetRequiredService<IAppEnvironment>();
            await restarted.InitAsync();
            Assert.Equal(6102, restarted.SelectedUserDetails.UserID);
            Assert.Equal(8101, restarted.SelectedStudentDetails.ID);

            await restarted.ResetAsync();
            // A third provider finds no valid account, which proves that ResetAsync removed the
            // stored accounts and did not just clear the restarted instance.
            Assert.False(services().GetRequiredService<IAppEnvironment>().HasValidSelectedAccount());
        }

        [Fact]
        public async Task DeviceIsRegisteredAndDeregistered()
        {
            var provider = services();
            var environment = await SignInAsync(provider, Mark);
            // Every device call below takes the token obtained from the signed-in environment.
            var token = await environment.ServiceTokenProvider.GetTokenAsync();
            var devices = provider.GetRequiredService<IDeviceWebServices>();

            Assert.True(await devices.RegisterDeviceAsync(new RegisterDeviceRequestDTO { UniqueDeviceID = "phone-1", DeviceToken = "push-1", DeviceType = "Android", UserID = 6102, AppVersion = "3.5", DeviceVersion = "14" }, token));
            Assert.Contains(await devices.GetRegisteredDevicesAsync(token), d => d.UniqueDeviceID == "phone-1" && d.DeviceToken == "push-1");

            Assert.True(await devices.DeRegisterDeviceAsync(new DeRegisterDeviceRequestDTO { UniqueDeviceID = "phone-1", UserID = 6102 }, token));
            // Deregistering by UniqueDeviceID takes the device out of the registered list.
            Assert.DoesNotContain(await devices.GetRegisteredDevicesAsync(token), d => d.UniqueDeviceID == "phone-1");
        }

        [Fact]
        public async Task TokenIsTakenFromTheCacheUntilInvalidated()
        {
            var environment = await SignInAsync(services(), Mark);
            var first = await environment.ServiceTokenProvider.GetTokenAsync();
            var cached = await environment.ServiceTokenProvider.GetTokenAsync();
            // Passing true forces a new token, while the plain calls return the cached one; the
            // assertions compare the token strings.
            var renewed = await environment.ServiceTokenProvider.GetTokenAsync(true);

            Assert.Equal(first.AuthenticationToken.Token, cached.AuthenticationToken.Token);
            Assert.NotEqual(first.AuthenticationToken.Token, renewed.AuthenticationToken.Token);
        }

        [Fact]
        public async Task BaseAddressOfAnUnknownSchoolFailsAndAnInactiveSchoolHasNone()
        {
            var store = services().GetRequiredService<IBaseAddressStore>();
            // School 200517 is active and yields an address, inactive 300876 yields an empty
            // address without throwing, and an unknown id throws BaseAddressException.
            Assert.False(string.IsNullOrEmpty(await store.GetBaseAddressAsync("200517", UserType.Parent)));
            Assert.Equal("", await store.GetBaseAddressAsync("300876", UserType.Parent));
            await Assert.ThrowsAsync<BaseAddressException>(() => store.GetBaseAddressAsync("999999", UserType.Parent));
        }

        [Fact]
        public async Task WithoutAccountNothingIsSelected()
        {
            var provider = services();
            var environment = provider.GetRequiredService<IAppEnvironment>();
            await environment.InitAsync();

            // With nothing stored, InitAsync selects nothing, and the account store throws
            // AccountNotSelectedException instead of returning null.
            Assert.False(environment.HasValidSelectedAccount());
            Assert.Throws<AccountNotSelectedException>(() => provider.GetRequiredService<IAccountStore>().GetSelectedAccount());
        }

        /// <summary>
        /// Every call is used by the tests as a separate app start on shared stored state.
        /// </summary>
        private static IServiceProvider services() => Services();
    }
}
