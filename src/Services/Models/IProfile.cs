/*
 * Describes a profile as a flat set of string properties: display data, the OTP secret and
 * settings, a credential token, location values, notification service addresses and flags.
 */
namespace DorriRix.Services.Models
{
    public interface IProfile
    {
        string LogoPath { get; set; }
        string NameSurname { get; set; }
        string SecretKey { get; set; }
        string ProfileId {  get; set; }
        string ErrorCode { get; set; }
        string CredentialToken { get; set; }
        string LocationX { get; set; }
        string LocationY { get; set; }
        string LocationDistance { get; set; }
        /// <summary>
        /// Numeric settings such as this and OtpDigit are kept as text, the same form in which
        /// GenerateTOTP takes its step and digits before converting them with Convert.ToInt32.
        /// </summary>
        string TimeStep { get; set; }
        string OtpDigit { get; set; }
        string NotifServiceAddress { get; set; }
        string NotifServiceAddress2 { get; set; }
        string PhoneActivation { get; set; }
        string ExpirationDayCount { get; set; }
        string PassReq { get; set; }
    }
}
