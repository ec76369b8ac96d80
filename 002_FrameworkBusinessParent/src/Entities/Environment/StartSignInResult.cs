/*
 * Output of the first sign-in step: the token obtained from credentials and the users available to
 * choose from. CompleteSignInAsync takes this result back together with the chosen contact.
 */
using Framework.WebServices.Models.Authentication;
using Framework.WebServices.Models.WebServices.MCAS.User;
using System.Collections.Generic;

namespace Framework.Business.Parent.Entities.Environment
{
    public class StartSignInResult
    {
        public ServiceToken ServiceToken { get; }
        public IEnumerable<MCASUserDTO> AvailableContacts { get; }

        public StartSignInResult(ServiceToken serviceToken, IEnumerable<MCASUserDTO> availableContacts)
        {
            ServiceToken = serviceToken;
            AvailableContacts = availableContacts;
        }
    }
}
