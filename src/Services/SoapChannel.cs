using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace DorriRix.Services
{
    /// <summary>
    /// One SOAP 1.1 call over WCF's BasicHttpBinding: Transport security for an https address, none
    /// for http. The call runs off the UI thread; its result or exception reaches the caller.
    /// </summary>
    static class SoapChannel
    {
        public static async Task<TResult> Call<TContract, TResult>(EndpointAddress address, Func<TContract, Task<TResult>> call)
        {
            var binding = new BasicHttpBinding(address.Uri.Scheme == Uri.UriSchemeHttps ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            var factory = new ChannelFactory<TContract>(binding, address);
            TContract channel = factory.CreateChannel();
            try
            {
                return await Task.Run(() => call(channel));
            }
            finally
            {
                ((IClientChannel)channel).Abort();
                factory.Abort();
            }
        }
    }
}
