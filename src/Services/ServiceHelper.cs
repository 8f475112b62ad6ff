/*
 * Builds a static SOAP endpoint address from a fixed URL, and wraps the app-wide profile SOAP
 * service's credential call, passing the profile ID and stamp ID through unchanged.
 */
namespace DorriRix.Services
{
    using DorriRix.Services.Models;
    using System.ServiceModel;
    using System.Threading.Tasks;

    public class ServiceHelper
    {
        private static string WebServiceAddress = "https://mfaapi.example/GetMobileProfileWS.asmx";

        public static EndpointAddress endpointAddress = new EndpointAddress(WebServiceAddress);

        public async Task<ICreateProfileCredentialResponse> GetProfileCredentialAsync(string profileID, string stampID)
        {
            return await App.ProfileSoapService.CreateCredential(profileID, stampID);
        }
    }
}
