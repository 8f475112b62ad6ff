/*
 * Builds a notification from eight strings and turns it into display text using format strings
 * held in AppResources. ToString fills all eight values into NotificationMessageText, while
 * ToStringN fills only the profile name, reference code and date into NotificationMessageText2.
 */
namespace DorriRix.Models
{
    public class NotificationModel
    {
        public string ProfileName { get; set; }
        public string ServiceType { get; set; }
        public string Date { get; set; }
        public string RefCode { get; set; }
        public string ClientIP { get; set; }
        public string RequestIP { get; set; }
        public string Username { get; set; }
        public string ApplicationName { get; set; }

        /// <summary>
        /// Client IP is passed before request IP, and each value is stored under the property of
        /// the matching name.
        /// </summary>
        public NotificationModel(string _profileName, string _serviceType, string _date, string _refCode, string _clientIP, string _requestIP, string _username, string _appName)
        {
            ProfileName = _profileName;
            ServiceType = _serviceType;
            Date = _date;
            RefCode = _refCode;
            ApplicationName = _appName;
            ClientIP = _clientIP;
            RequestIP = _requestIP;
            Username = _username;
        }

        public override string ToString()
        {
            // Placeholders {0} to {7} receive these values in this order, with RequestIP at {4}
            // and ClientIP at {5}.
            return string.Format(AppResources.NotificationMessageText, ProfileName, RefCode, Date, ServiceType, RequestIP, ClientIP, Username, ApplicationName);
        }

        public string ToStringN()
        {
            return string.Format(AppResources.NotificationMessageText2, ProfileName, RefCode, Date);
        }
    }
}
