/*
 * View models for the account switcher. Each SelectAccountModel wraps an Account with the name of
 * its selected contact and the contacts linked to it. Each SelectAccountContactModel identifies
 * one contact by school and contact id, with an optional photo.
 */
using Framework.Business.Entities.Environment;
using System.Collections.Generic;

namespace Framework.Business.Parent.Entities.Environment
{
    public class SelectAccountModel
    {
        public Account Account { get; }
        public string SelectedContactName { get; }
        public IEnumerable<SelectAccountContactModel> LinkedContacts { get; }
        public SelectAccountModel(Account account, string selectedContactName, IEnumerable<SelectAccountContactModel> linkedContacts)
        {
            Account = account;
            SelectedContactName = selectedContactName;
            LinkedContacts = linkedContacts;
        }
    }

    public class SelectAccountContactModel
    {
        public string SchoolId { get; }
        public int ContactId { get; }
        public string ContactName { get; }
        public byte[] ContactPhoto { get; }

        /// <summary>
        /// The photo defaults to null when it is not supplied.
        /// </summary>
        public SelectAccountContactModel(string schoolId, int contactId, string contactName, byte[] contactPhoto = null)
        {
            SchoolId = schoolId;
            ContactId = contactId;
            ContactName = contactName;
            ContactPhoto = contactPhoto;
        }
    }
}
