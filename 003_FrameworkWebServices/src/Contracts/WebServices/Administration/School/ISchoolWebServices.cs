/*
 * Declares token-based lookups of a school: its details as a SchoolDTO or as an unparsed string,
 * and its logo as raw bytes.
 */
using Framework.WebServices.Models.Authentication;
using Framework.WebServices.Models.WebServices.Administration.School;
using System.Threading.Tasks;

namespace Framework.WebServices.Contracts.WebServices.Administration.School
{
    public interface ISchoolWebServices
    {
        Task<SchoolDTO> GetSchoolDetailAsync(ServiceToken serviceToken);
        Task<string> GetSchoolDetailAsStringAsync(ServiceToken serviceToken);
        Task<byte[]> GetSchoolLogoAsync(ServiceToken serviceToken);
    }
}
