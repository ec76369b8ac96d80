/*
 * Immutable pairing of a service token with the date it was created, both set only by the
 * constructor.
 */
using System;
using Framework.WebServices.Models.Authentication;

namespace Framework.Business.Entities.Environment
{
    public class CachedServiceToken
    {
        public CachedServiceToken(ServiceToken serviceToken, DateTimeOffset createdDate)
        {
            ServiceToken = serviceToken;
            CreatedDate = createdDate;
        }

        public ServiceToken ServiceToken { get; }
        public DateTimeOffset CreatedDate { get; }
    }
}
