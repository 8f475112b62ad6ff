/*
 * Calls two operations of the mobile-profile SOAP service and wraps each string reply in the model
 * type that its interface returns. The contract interface describes the wire operations for WCF.
 * MobileProfileSoap opens one channel per call through SoapChannel at the shared endpoint.
 */
using DorriRix.Models;
using DorriRix.Services.Models;
using System.ServiceModel;
using System.Threading.Tasks;

namespace DorriRix.Services
{
    /// <summary>
    /// The namespace and each Action value go into the SOAP request, so they must match the
    /// operations the service offers.
    /// </summary>
    [ServiceContract(Namespace = "http://tempuri.org/"), XmlSerializerFormat]
    public interface IMobileProfileSoapContract
    {
        [OperationContract(Action = "http://tempuri.org/CreateCredential")]
        Task<string> CreateCredentialAsync(string profileId, string credentialToken);

        [OperationContract(Action = "http://tempuri.org/MobileProfileLogout")]
        Task<string> MobileProfileLogoutAsync(string credential);
    }

    /// <summary>The mobile-profile service, at ServiceHelper.endpointAddress.</summary>
    public class MobileProfileSoap : IMobileProfileSoap
    {
        public async Task<ICreateProfileCredentialResponse> CreateCredential(string profileID, string token)
        {
            // Whatever string the service returns is passed on unchanged inside the response
            // object, for the caller to interpret.
            string result = await SoapChannel.Call<IMobileProfileSoapContract, string>(ServiceHelper.endpointAddress, c => c.CreateCredentialAsync(profileID, token));
            return new CreateProfileCredentialResponse { CreateProfileCredentialResult = result };
        }

        public async Task<IMobileProfileLogoutResult> MobileProfileLogoutWS(string credentialToken)
        {
            // The credential token is sent as the operation's credential parameter. Any reply
            // string, success or not, is wrapped in the same way.
            string result = await SoapChannel.Call<IMobileProfileSoapContract, string>(ServiceHelper.endpointAddress, c => c.MobileProfileLogoutAsync(credentialToken));
            return new MobileProfileLogoutResult { MobileProfileLogoutResults = result };
        }
    }
}
