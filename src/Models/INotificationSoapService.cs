/*
 * Declares async notification calls for a profile: registering a notification token with its OS
 * type, setting a status by reference code, fetching notifications as strings, and sending a phone
 * number or SMS code to a notification address.
 */
using System.Threading.Tasks;

namespace DorriRix.Models
{
    public interface INotificationSoapService
    {
        Task<bool> SetNotificationTokensAsync(string _profileId, string profileIdList, string notifToken, string OSType);
        Task<bool> SetNotificationStatusAsync(string _profileId, string refCode, string status);
        Task<string[]> GetNotificationsAsync(string _profileId, string _profileIdList);
        Task<bool> SendPhoneNumberAsync(string _profileId, string _phone, string _notifAddr);
        Task<bool> SendSMSCodeAsync(string _profileId, string _phone, string _code, string _notifAddr);
    }
}
