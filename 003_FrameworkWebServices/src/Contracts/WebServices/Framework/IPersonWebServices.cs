/*
 * Declares a token-based fetch of one person's photo, given by integer id, as raw bytes.
 */
using Framework.WebServices.Models.Authentication;
using System.Threading.Tasks;

namespace Framework.WebServices.Contracts.WebServices.Framework
{
    public interface IPersonWebServices
    {
        Task<byte[]> GetPersonRawPhotoAsync(int personId, ServiceToken serviceToken);
    }
}
