/*
 * Reply shapes for the wallet web calls. Response<T> holds the success flag, description, item
 * count and typed Data that every reply shares. Each named subclass fixes T for one call, using
 * object where the reply carries no useful data. GetTicketListResponse also has a Cached flag.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IxneLio.Models
{
    public class Response<T> : IResponse
    {
        public int TotalItems { get; set; }
        public bool Success { get; set; }
        public string ResultDescription { get; set; }
        /// <summary>
        /// JsonIgnore keeps this and Unauthorized out of the JSON in both directions, so a reply
        /// never sets them.
        /// </summary>
        [JsonIgnore]
        public Exception InnerException { get; set; }
        [JsonIgnore]
        public bool Unauthorized { get; set; }
        public T Data { get; set; }
    }

    public class VerifyPhoneNumberData
    {
        public int ApplicationTokenId { get; set; }
    }

    public class AuthorizeUserData
    {
        public string Password { get; set; }
    }

    public class AuthenticateUserData
    {
        public ApplicationUser ApplicationUser { get; set; }
        public string SecurityToken { get; set; }
    }

    public class VerifyPhoneNumberResponse : Response<VerifyPhoneNumberData> { }

    public class AuthorizeUserResponse : Response<AuthorizeUserData> { }

    public class AuthenticateUserResponse : Response<AuthenticateUserData> { }

    public class UpdateUserResponse : Response<object> { }

    public class GetTicketListResponse : Response<List<Ticket>>
    {
        public bool Cached { get; set; }
    }

    public class GetTicketDetailResponse : Response<Ticket> { }

    public class TransferTicketResponse : Response<object> { }

    public class NullDataResponse : Response<object> { }
}
