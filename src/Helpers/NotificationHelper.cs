/*
 * Turns push-notification payloads into stored Notification rows and on-screen prompts, and sends
 * replies back to the notification service. Each entry point reads the same payload keys, loads
 * and decrypts the matching Profile, and branches on whether that profile has a password:
 * protected profiles go through PasswordPopup with TempClass.profile set, and others get
 * NotificationScreen or an immediate reply. Replies go through SetNotificationStatusAsync; a
 * successful reply deletes the local row by reference code and calls SetNotificationCount. That
 * method purges rows older than one minute and refreshes the MainPage badge.
 * TempClass.isActiveNotification is shared state that stops accept and reject while it is set.
 */
using DorriRix.Models;
using DorriRix.Tools;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
namespace DorriRix.Helpers
{
    public static class NotificationHelper
    {
        public static async Task<int> ShowNotificationPopup(IDictionary<string, object> Data)
        {
            string profileID = Data["profileId"] as string;
            string reference = Data["reference"] as string;
            // The stored time is the local receive time, not a value from the payload, and it uses
            // the pattern DateHelper parses; SetNotificationCount expires the row one minute after
            // it.
            string date = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
            string serviceType = Data["serviceType"] as string;
            string clientIP = Data["clientIP"] as string;
            string requestIP = Data["requestIP"] as string;
            string username = Data["username"] as string;
            string applicationName = Data["applicationName"] as string;

            Task<Profile> profile = App.Database.GetProfileByProfileIDAsync(profileID);
            // Blocks on the lookup through Result, then rewrites the loaded object's encrypted
            // fields to plaintext; ProfileName and ProfilePass are read as stored, since the
            // decrypt leaves them alone.
            profile.Result.ProfileInfoDecrypt();

            Notification notification = new Notification();

            // Only a payload with a non-empty profile ID and reference code is shown and saved;
            // otherwise the method just returns 0, as it does on every path.
            if (profileID != string.Empty && reference != string.Empty)
            {
                var model = new Models.NotificationModel(profile.Result.ProfileName, serviceType, date, reference, clientIP, requestIP, username, applicationName);

                // A profile with a password must be unlocked first, so the profile is parked in
                // TempClass.profile and PasswordPopup gets the model and the profile name.
                if (!string.IsNullOrEmpty(profile.Result.ProfilePass))
                {
                    TempClass.profile = profile.Result;
                    await PopupNavigation.Instance.PushAsync(new PasswordPopup(true, "", model, TempClass.profile.ProfileName), true);
                    notification = new Notification
                    {
                        ProfileName = profile.Result.ProfileName,
                        ServiceType = serviceType,
                        Date = date,
                        RefCode = reference,
                        ClientIP = clientIP,
                        RequestIP = requestIP,
                        Username = username,
                        Application = applicationName
                    };
                }
                else
                {
                    // Without a password, the notification text, profile ID and reference go
                    // straight to NotificationScreen.
                    await PopupNavigation.Instance.PushAsync(new NotificationScreen(model.ToString(), profileID, reference), true);
                    notification = new Notification
                    {
                        ProfileName = profile.Result.ProfileName,
                        ServiceType = serviceType,
                        Date = date,
                        RefCode = reference,
                        ClientIP = clientIP,
                        RequestIP = requestIP,
                        Username = username,
                        Application = applicationName
                    };
                }
                // Both branches build the same record. SaveNotificationAsync skips it when a row
                // with this RefCode already exists, so a repeated payload is stored once.
                await App.Database.SaveNotificationAsync(notification);
            }
            return 0;
        }

        /// <summary>
        /// Builds and saves the same record as ShowNotificationPopup, without any popup; because it
        /// is async void, callers cannot await it or observe its exceptions.
        /// </summary>
        public static async void SaveNotification(IDictionary<string, object> Data)
        {
            string profileID = Data["profileId"] as string;
            string reference = Data["reference"] as string;
            string date = System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
            string serviceType = Data["serviceType"] as string;
            string clientIP = Data["clientIP"] as string;
            string requestIP = Data["requestIP"] as string;
            string username = Data["username"] as string;
            string applicationName = Data["applicationName"] as string;
            Task<Profile> profile = App.Database.GetProfileByProfileIDAsync(profileID);
            profile.Result.ProfileInfoDecrypt();
            if (profileID != string.Empty && reference != string.Empty)
            {
                Notification notification = new Notification
                {
                    ProfileName = profile.Result.ProfileName,
                    ServiceType = serviceType,
                    Date = date,
                    RefCode = reference,
                    ClientIP = clientIP,
                    RequestIP = requestIP,
                    Username = username,
                    Application = applicationName
                };

                await App.Database.SaveNotificationAsync(notification);
            }
        }

        /// <summary>
        /// Purges expired notifications, then shows the remaining count on the main page badge;
        /// because it is async void, callers do not wait for either step.
        /// </summary>
        public static async void SetNotificationCount()
        {
            List<Notification> notifList = await App.Database.GetNotificationsAsync();
            if (notifList.Count != 0)
            {

                foreach (var notif in notifList)
                {
                    DateTime dt_date_notif;
                    // A date that fails to parse leaves DateTime's minimum value, so that row
                    // always counts as expired and is deleted.
                    DateHelper.ConvertDate(notif.Date, out dt_date_notif);
                    DateTime dt_date_notif_Added1Minute = dt_date_notif.AddMinutes(1);

                    // CompareTo is positive only when now is later than the stored time plus one
                    // minute. For example, a row stored at 10:00:00 survives a check at 10:01:00
                    // and is deleted at 10:01:01.
                    int result = DateTime.Now.CompareTo(dt_date_notif_Added1Minute);
                    if (result > 0)
                    {
                        await App.Database.DeleteNotificationByRefCodeAsync(notif.RefCode);
                    }
                }
            }

            // The badge is a UI element, so the count read and the visibility and text updates run
            // on the main thread; a count of 0 hides the badge, and 3 shows it with the text 3.
            Device.BeginInvokeOnMainThread(() =>
            {
                var notifCount = App.Database.GetNotificationCount();
                if (notifCount == 0)
                {
                    MainPage.shared._badgeView.IsVisible = false;
                }
                else
                {
                    MainPage.shared._badgeView.IsVisible = true;
                    MainPage.shared._badgeView.Text = Convert.ToString(notifCount);
                }
            });
        }

        public static async Task<bool> SetNotificationStatusAsync(string profileID, string refCode, string status)
        {
            // Only an empty profile ID or status returns false without calling
            // App.NotificationSoap; refCode is passed on as given.
            if (profileID != string.Empty && status != string.Empty)
            {
                return await App.NotificationSoap.SetNotificationStatusAsync(profileID, refCode, status);
            }
            return false;
        }
        
        /// <summary>
        /// Sends a positive answer to a notification. Without connectivity, an alert is shown
        /// instead. While TempClass.isActiveNotification is set, nothing happens. The payload
        /// supplies only display fields, and the profile and reference come from the parameters.
        /// </summary>
        public static async Task<int> AcceptNotification(string profileID, string refCode, IDictionary<string, object> Data)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (!TempClass.isActiveNotification)
                {

                    string date = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
                    string serviceType = Data["serviceType"] as string;
                    string clientIP = Data["clientIP"] as string;
                    string requestIP = Data["requestIP"] as string;
                    string username = Data["username"] as string;
                    string applicationName = Data["applicationName"] as string;
                    Task<Profile> profile = App.Database.GetProfileByProfileIDAsync(profileID);
                    profile.Result.ProfileInfoDecrypt();

                    if (!string.IsNullOrEmpty(profile.Result.ProfilePass))
                    {
                        // Setting the flag before PasswordPopup makes later accept or reject calls
                        // return without action for as long as it stays set.
                        TempClass.isActiveNotification = true;
                        var model = new Models.NotificationModel(profile.Result.ProfileName, serviceType, date, refCode, clientIP, requestIP, username, applicationName);
                        TempClass.profile = profile.Result;
                        await App.Current.MainPage.Navigation.PushPopupAsync(new PasswordPopup(true, "", model, null));
                    }
                    else
                    {
                        await App.Current.MainPage.Navigation.PushPopupAsync(new Loading());
                        // The reply is a time-based one-time code built from the profile's
                        // SecretKey, OtpDigit and TimeStep, then encrypted with the profile ID as
                        // the key.
                        string response = Crypto.Process.Encrypt(Crypto.GenerateOTPs.GenerateTOTP(profile.Result.SecretKey, profile.Result.OtpDigit, profile.Result.TimeStep), profileID);

                        // Loading stays up during the call, and both outcomes end with
                        // PopAllPopupAsync, which closes it together with any other popup.
                        if (await SetNotificationStatusAsync(profileID, refCode, response))
                        {
                            await App.Database.DeleteNotificationByRefCodeAsync(refCode);
                            // Not awaited: the local delete has already finished, and the badge
                            // refresh completes on its own.
                            SetNotificationCount();
                            await App.Current.MainPage.Navigation.PopAllPopupAsync();
                        }
                        else
                        {
                            await App.Current.MainPage.Navigation.PopAllPopupAsync();
                            await App.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.AcceptingError, AppResources.OK);
                        }
                    }
                }
            }
            else
            {
                await App.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.InternetError, AppResources.OK);
            }
            return 0;
        }

        /// <summary>
        /// Follows the same flow as AcceptNotification, including the password branch and the flag,
        /// but the reply carries a fixed value instead of a one-time code.
        /// </summary>
        public static async Task<int> RejectNotification(string profileID, string refCode, IDictionary<string, object> Data)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                if (!TempClass.isActiveNotification)
                {
                    string date = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
                    string serviceType = Data["serviceType"] as string;
                    string clientIP = Data["clientIP"] as string;
                    string requestIP = Data["requestIP"] as string;
                    string username = Data["username"] as string;
                    string applicationName = Data["applicationName"] as string;
                    Task<Profile> profile = App.Database.GetProfileByProfileIDAsync(profileID);
                    profile.Result.ProfileInfoDecrypt();
                    if (!string.IsNullOrEmpty(profile.Result.ProfilePass))
                    {
                        TempClass.isActiveNotification = true;
                        TempClass.profile = profile.Result;
                        var model = new Models.NotificationModel(profile.Result.ProfileName, serviceType, date, refCode, clientIP, requestIP, username, applicationName);
                        await App.Current.MainPage.Navigation.PushPopupAsync(new PasswordPopup(true, "", model, null));
                    }
                    else
                    {
                        await App.Current.MainPage.Navigation.PushPopupAsync(new Loading());
                        // The rejection reply is the string "0" encrypted with the profile ID.
                        // This value and the error text are the only differences from acceptance.
                        string response = Crypto.Process.Encrypt("0", profileID);

                        if (await SetNotificationStatusAsync(profileID, refCode, response))
                        {
                            await App.Database.DeleteNotificationByRefCodeAsync(refCode);
                            SetNotificationCount();
                            await App.Current.MainPage.Navigation.PopAllPopupAsync();
                        }
                        else
                        {
                            await App.Current.MainPage.Navigation.PopAllPopupAsync();
                            await App.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.RejectingError, AppResources.OK);
                        }
                    }
                }
            }
            else
            {
                await App.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.InternetError, AppResources.OK);
            }
            return 0;
        }
    }
}
