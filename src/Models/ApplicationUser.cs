/*
 * Account, contact, address and device fields of a wallet user, with no logic of its own. In this
 * document it arrives as the ApplicationUser inside the data of an authenticate reply.
 */
using System;

namespace IxneLio.Models
{
    public class ApplicationUser
    {
        public int ApplicationUserId { get; set; }
        public int ApplicationTokenId { get; set; }
        public string PhoneNumber { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string City { get; set; }
        public string DeviceAddress { get; set; }
        public int DeviceOSTypeId { get; set; }
        public DateTime LastLogin { get; set; }
        public bool IsEnabled { get; set; }
        public string Address { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public string WalletUserToken { get; set; }
    }
}
