/*
 * Carries a set of email strings together with an optional contact identifier.
 */
using System.Collections.Generic;

namespace Framework.WebServices.Models.Authentication
{
    public class RetrieveEmailsDTO
    {
        public IEnumerable<string> Emails { get; set; }
        public int? ContactId { get; set; }
    }
}
