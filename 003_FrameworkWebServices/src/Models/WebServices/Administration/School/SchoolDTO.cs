/*
 * Describes a school as the school details endpoint returns it, with address, telephone and email
 * each nested in its own small single-string type.
 */
namespace Framework.WebServices.Models.WebServices.Administration.School
{
    public class SchoolDTO
    {
        /// <summary>
        /// GetSchoolDetailAsync overwrites this with the token's school ID after deserializing.
        /// </summary>
        public string ID { get; set; }
        public string SchoolName { get; set; }
        public int LEAID { get; set; }
        public AddressDTO Address { get; set; }
        public TelephoneDTO Telephone { get; set; }
        public EmailDTO Email { get; set; }
    }

    public class AddressDTO
    {
        public string FormattedAddress { get; set; }
    }

    public class TelephoneDTO
    {
        public string Number { get; set; }
    }

    public class EmailDTO
    {
        public string Address { get; set; }
    }
}
