/*
 * Contract for looking up a base address string by school id and user type, asynchronously.
 */
using System;
using System.Threading.Tasks;
using Framework.WebServices.Enums;
using Framework.WebServices.Models.Authentication;

namespace Framework.Business.Contracts.Environment
{
    public interface IBaseAddressStore
    {
        Task<string> GetBaseAddressAsync(string schoolId, UserType userType, bool invalidateCache = false);
    }
}
