/*
 * Holds the credential string returned when a profile credential is created.
 */
namespace DorriRix.Services.Models
{
    public interface ICreateProfileCredentialResponse
    {
        string CreateProfileCredentialResult { get; set; }
    }
}
