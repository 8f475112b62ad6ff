/*
 * Calls the notification SOAP service for a profile. Calls tied to a stored profile go through
 * CallProfile, which uses that profile's first notification address. If anything there throws,
 * CallProfile repeats the same call at the profile's second address, and an exception from that
 * attempt reaches the caller. SendPhoneNumberAsync and SendSMSCodeAsync instead take the address
 * from their caller and try it only once. Each call opens its own channel through SoapChannel.
 */
using DorriRix.Helpers;
using DorriRix.Models;
using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace DorriRix.Services
{
    [ServiceContract(Namespace = "http://tempuri.org/"), XmlSerializerFormat]
    public interface INotificationSoapContract
    {
        /// <summary>
        /// In the request, parameter names become element names, so renaming a parameter changes
        /// the message sent.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/SetNotificationTokens")]
        Task<bool> SetNotificationTokensAsync(string profileId, string profileIdList, string notifToken, string osType);

        [OperationContract(Action = "http://tempuri.org/SetNotificationStatus")]
        Task<bool> SetNotificationStatusAsync(string profileId, string refCode, string status);

        [OperationContract(Action = "http://tempuri.org/GetNotifications")]
        Task<string[]> GetNotificationsAsync(string profileId, string profileIdList);

        [OperationContract(Action = "http://tempuri.org/SendPhoneNumber")]
        Task<bool> SendPhoneNumberAsync(string profileId, string phone);

        [OperationContract(Action = "http://tempuri.org/SendSMSCode")]
        Task<bool> SendSMSCodeAsync(string profileId, string phone, string code);
    }

    /// <summary>
    /// The notification service, at the address of the profile that a call names: its first
    /// notification address, and its second when a call to the first fails.
    /// </summary>
    public class NotificationSoapService : INotificationSoapService
    {
        /// <summary>
        /// The try covers the first address lookup as well as the call, so an exception from either
        /// one moves on to index 1.
        /// </summary>
        static async Task<T> CallProfile<T>(string profileId, Func<INotificationSoapContract, Task<T>> call)
        {
            try
            {
                return await Call(ProfileHelper.GetProfileNotifAddress(profileId, 0), call);
            }
            catch (Exception)
            {
                return await Call(ProfileHelper.GetProfileNotifAddress(profileId, 1), call);
            }
        }

        /// <summary>
        /// An address string that is null or not an absolute URI makes EndpointAddress throw here,
        /// which CallProfile also treats as a failed attempt.
        /// </summary>
        static Task<T> Call<T>(string address, Func<INotificationSoapContract, Task<T>> call) => SoapChannel.Call(new EndpointAddress(address), call);

        /// <summary>
        /// Only _profileId is used to choose the address. The list is passed on unchanged, so the
        /// comma-joined IDs from App.SendNotificationToken reach the service as a single string.
        /// </summary>
        public Task<bool> SetNotificationTokensAsync(string _profileId, string profileIdList, string notifToken, string OSType) =>
            CallProfile(_profileId, c => c.SetNotificationTokensAsync(_profileId, profileIdList, notifToken, OSType));

        public Task<bool> SetNotificationStatusAsync(string _profileId, string refCode, string status) =>
            CallProfile(_profileId, c => c.SetNotificationStatusAsync(_profileId, refCode, status));

        public Task<string[]> GetNotificationsAsync(string _profileId, string _profileIdList) =>
            CallProfile(_profileId, c => c.GetNotificationsAsync(_profileId, _profileIdList));

        /// <summary>
        /// The caller's _notifAddr chooses the address, and there is no second address to fall back
        /// on.
        /// </summary>
        public Task<bool> SendPhoneNumberAsync(string _profileId, string _phone, string _notifAddr) =>
            Call(_notifAddr, c => c.SendPhoneNumberAsync(_profileId, _phone));

        public Task<bool> SendSMSCodeAsync(string _profileId, string _phone, string _code, string _notifAddr) =>
            Call(_notifAddr, c => c.SendSMSCodeAsync(_profileId, _phone, _code));
    }
}
