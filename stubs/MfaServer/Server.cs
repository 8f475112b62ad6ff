// Stand-in for the MFA server: answers, at any path, the SOAP 1.1 operations that the app's clients
// call, for the profiles in profiles.json beside it. It uses the app's own Crypto.Process for the
// encrypted answers and Otp.NET to check codes, and prints one line a call with its outcome.
using DorriRix.Crypto;
using OtpNet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace MfaServer
{
    public class Server
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Tempuri = "http://tempuri.org/";

        readonly HttpListener listener = new HttpListener();
        readonly List<Dictionary<string, string>> profiles;
        // credential -> (profile, the key its GetProfile answer is encrypted with)
        readonly Dictionary<string, (Dictionary<string, string> Profile, string Key)> credentials = new();
        readonly Dictionary<string, string> tokens = new();

        public List<string> Log { get; } = new List<string>();

        public Server(string address)
        {
            profiles = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "profiles.json")));
            foreach (var profile in profiles.Where(p => p["NotifServiceAddress"] == ""))
                profile["NotifServiceAddress"] = address;
            listener.Prefixes.Add(address);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Answer(context));
                }
            });
        }

        public void Stop() => listener.Close();

        void Print(string line)
        {
            lock (Log) Log.Add(line);
            Console.WriteLine(line);
        }

        void Answer(HttpListenerContext context)
        {
            XElement call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
            string name = call.Name.LocalName;
            string Arg(string arg) => call.Elements().FirstOrDefault(e => e.Name.LocalName == arg)?.Value;
            object result;
            lock (credentials)
                result = name switch
                {
                    "CreateProfileCredential" => CreateProfileCredential(Arg("profileId"), Arg("stampId")),
                    "GetProfile" => GetProfile(Arg("credential")),
                    "CreateCredential" => CreateCredential(Arg("profileId"), Arg("credentialToken")),
                    "MobileProfileLogout" => MobileProfileLogout(Arg("credential")),
                    "SetNotificationTokens" => SetNotificationTokens(Arg("profileId"), Arg("profileIdList"), Arg("notifToken"), Arg("osType")),
                    "SetNotificationStatus" => SetNotificationStatus(Arg("profileId"), Arg("refCode"), Arg("status")),
                    _ => null
                };
            XElement body = result == null
                ? new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", name + " is not offered"))
                : new XElement(Tempuri + (name + "Response"), new XElement(Tempuri + (name + "Result"), result));
            if (result == null)
                Print(name + ": not offered");
            byte[] bytes = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", body)).ToString(SaveOptions.DisableFormatting));
            context.Response.StatusCode = result == null ? 500 : 200;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }

        Dictionary<string, string> Profile(string profileId) => profiles.FirstOrDefault(p => p["ProfileId"] == profileId);

        string CreateProfileCredential(string profileId, string stampId)
        {
            var profile = Profile(profileId);
            if (profile == null || profile["StampId"] != stampId)
            {
                Print($"CreateProfileCredential {profileId} {stampId}: unknown profile or stamp");
                return "ERROR:001";
            }
            string credential = Guid.NewGuid().ToString("N");
            bool downloadPassword = profile["DownloadPassword"] != "";
            string key = downloadPassword ? profile["DownloadPassword"] : "PROFILE_KEY_PLACEHOLDER";
            credentials[credential] = (profile, key);
            Print($"CreateProfileCredential {profileId}: credential issued{(downloadPassword ? " under the download password" : "")}");
            return (downloadPassword ? "" : "ID:") + Process.Encrypt(credential, key);
        }

        XElement[] GetProfile(string credential)
        {
            if (credential == null || !credentials.TryGetValue(credential, out var issued))
            {
                Print("GetProfile: unknown credential");
                return new[] { new XElement(Tempuri + "ErrorCode", "ERROR:008") };
            }
            Print($"GetProfile {issued.Profile["ProfileId"]}: sent");
            return issued.Profile.Where(f => f.Key != "StampId" && f.Key != "DownloadPassword")
                .Select(f => new XElement(Tempuri + f.Key, Process.Encrypt(f.Value, issued.Key)))
                .Append(new XElement(Tempuri + "ErrorCode", "")).ToArray();
        }

        string CreateCredential(string profileId, string credentialToken)
        {
            var profile = Profile(profileId);
            if (profile == null || profile["CredentialToken"] != credentialToken)
            {
                Print($"CreateCredential {profileId}: wrong credential token");
                return "ERROR:002";
            }
            string credential = Guid.NewGuid().ToString("N");
            credentials[credential] = (profile, null);
            Print($"CreateCredential {profileId}: credential issued");
            return credential;
        }

        string MobileProfileLogout(string credential)
        {
            if (credential == null || !credentials.Remove(credential, out var issued))
            {
                Print("MobileProfileLogout: unknown credential");
                return "ERROR:003";
            }
            Print($"MobileProfileLogout {issued.Profile["ProfileId"]}: logged out");
            return "OK";
        }

        string SetNotificationTokens(string profileId, string profileIdList, string token, string osType)
        {
            tokens[profileId] = token;
            Print($"SetNotificationTokens {profileId} [{profileIdList}] {osType}: token {token} kept");
            return "true";
        }

        string SetNotificationStatus(string profileId, string refCode, string status)
        {
            var profile = Profile(profileId);
            string answer = Process.Decrypt(status, profileId);
            if (profile != null && answer == "0")
            {
                Print($"SetNotificationStatus {profileId} {refCode}: rejected");
                return "true";
            }
            bool accepted = profile != null && new Totp(Convert.FromHexString(profile["SecretKey"]), step: int.Parse(profile["TimeStep"]), totpSize: int.Parse(profile["OtpDigit"]))
                .VerifyTotp(answer ?? "", out _, new VerificationWindow(previous: 1, future: 1));
            Print($"SetNotificationStatus {profileId} {refCode}: {(accepted ? "accepted" : "invalid")}");
            return accepted ? "true" : "false";
        }
    }
}
