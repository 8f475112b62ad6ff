/*
 * Plain property holders that put the SOAP replies behind the app's interfaces. Two of them wrap a
 * single returned string, and ProfileResult receives the GetProfile reply field by field.
 */
namespace DorriRix.Services.Models
{
    public class CreateProfileCredentialResponse : ICreateProfileCredentialResponse
    {
        public string CreateProfileCredentialResult { get; set; }
    }

    public class MobileProfileLogoutResult : IMobileProfileLogoutResult
    {
        public string MobileProfileLogoutResults { get; set; }
    }

    /// <summary>The GetProfile answer, read by WCF's XmlSerializer.</summary>
    public class ProfileResult : IProfile
    {
        /// <summary>
        /// Every field stays the string it was sent as, so any numeric value must be parsed by the
        /// code that uses it. The XmlSerializer fills each field by matching an element to the
        /// property's name.
        /// </summary>
        public string LogoPath { get; set; }
        public string NameSurname { get; set; }
        public string SecretKey { get; set; }
        public string ProfileId { get; set; }
        public string ErrorCode { get; set; }
        public string CredentialToken { get; set; }
        public string LocationX { get; set; }
        public string LocationY { get; set; }
        public string LocationDistance { get; set; }
        public string TimeStep { get; set; }
        public string OtpDigit { get; set; }
        public string NotifServiceAddress { get; set; }
        public string NotifServiceAddress2 { get; set; }
        public string PhoneActivation { get; set; }
        public string ExpirationDayCount { get; set; }
        public string PassReq { get; set; }
    }
}
