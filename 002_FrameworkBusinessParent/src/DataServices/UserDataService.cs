/*
 * Passes most user web service calls straight through. The two collection calls are the exception:
 * they drop any user whose first student's school has no parent base address. Both collection
 * methods apply the same filter, one on typed DTOs and one on raw JSON. They look up base
 * addresses one user at a time, in order, awaiting each lookup before moving to the next.
 */
using Framework.Business.Contracts.Environment;
using Framework.Business.Parent.Contracts.DataServices;
using Framework.WebServices.Contracts.WebServices.MCAS;
using Framework.WebServices.Enums;
using Framework.WebServices.Models.Authentication;
using Framework.WebServices.Models.WebServices.MCAS.User;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Framework.Business.Parent.DataServices
{
    public class UserDataService : IUserDataService
    {
        private readonly IUserWebServices _userWebServices;
        /// <summary>
        /// Used only to test whether a student's school resolves to a parent base address.
        /// </summary>
        private readonly IBaseAddressStore _baseAddressStore;

        public UserDataService(IUserWebServices userWebServices, IBaseAddressStore baseAddressStore)
        {
            _userWebServices = userWebServices;
            _baseAddressStore = baseAddressStore;
        }

        public Task<MCASUserDTO> GetUserDetailsAsync(ServiceToken serviceToken)
        {
            return _userWebServices.GetUserDetailsAsync(serviceToken);
        }

        public Task<string> GetUserDetailsAsStringAsync(ServiceToken serviceToken)
        {
            return _userWebServices.GetUserDetailsAsStringAsync(serviceToken);
        }

        /// <summary>
        /// A user is kept only when Students is non-null and non-empty and the first student's
        /// school resolves to a non-empty parent address. Later students are never checked. For
        /// example, a user whose first student attends a school with an empty address is dropped,
        /// even if a second student's school has an address.
        /// </summary>
        public async Task<IEnumerable<MCASUserDTO>> GetUserDetailsCollectionAsync(ServiceToken serviceToken)
        {
            // Filter out users with no students or with schools not supporting the Mobile Parent App
            var users = (await _userWebServices.GetUserDetailsCollectionAsync(serviceToken)).ToList();
            var filteredUsers = new List<MCASUserDTO>();

            foreach (var user in users)
            {
                if (user.Students != null)
                {
                    var student = user.Students.FirstOrDefault();
                    if (student != null)
                    {
                        var url = await _baseAddressStore.GetBaseAddressAsync(student.SchoolID, UserType.Parent, false);

                        if (!string.IsNullOrEmpty(url))
                        {
                            filteredUsers.Add(user);
                        }
                    }
                }
            }

            return filteredUsers;
        }

        public async Task<string> GetUserDetailsCollectionAsStringAsync(ServiceToken serviceToken)
        {
            // The raw response must be a JSON array; JArray.Parse throws on any other top-level
            // shape.
            var users = JArray.Parse(await _userWebServices.GetUserDetailsCollectionAsStringAsync(serviceToken));
            var filteredArray = new JArray();

            foreach (var userJToken in users)
            {
                // Array items that are not JSON objects are skipped.
                if (userJToken is JObject user)
                {
                    // A missing Students property gives null, and that user is then skipped.
                    var student = (JArray)user["Students"];
                    if (student != null && student.Count > 0)
                    {
                        // Only the first student's SchoolID is used, which matches the typed
                        // filter above.
                        var schoolId = (string)((JObject)student.First)["SchoolID"];
                        var url = await _baseAddressStore.GetBaseAddressAsync(schoolId, UserType.Parent, false);

                        if (!string.IsNullOrEmpty(url))
                        {
                            filteredArray.Add(userJToken);
                        }
                    }
                }
            }

            // JArray.ToString writes the kept items with indented formatting, so the output can
            // differ in layout from the input.
            return filteredArray.ToString();
        }

        public Task SaveUserActivityAsync(int userId, int studentId, MCASUserActivityType activityType, ServiceToken serviceToken)
        {
            return _userWebServices.SaveUserActivityAsync(userId, studentId, activityType, serviceToken);
        }
    }
}
