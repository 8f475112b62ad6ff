/*
 * Main screen of the app: it lists stored profiles and starts the QR-based flows for adding a
 * profile or answering a login request. Profiles are read from App.Database into the static
 * profileList. That list is rebuilt each time the page appears, after expired notifications are
 * removed and the badge count is updated. Tapping a profile row or its QR icon loads and decrypts
 * the profile into TempClass.profile. It then either asks for the profile password through
 * PasswordPopup or goes straight to ProfilePage or a login scan. Scanner checks the camera and its
 * permission, then routes to QRScan or QRScanForLogin; QRScan hands the scanned text to
 * CheckProfileInfo, whose numeric ErrorCode picks the next popup or alert.
 */
using DorriRix.CustomControls;
using DorriRix.Helpers;
using DorriRix.Models;
using DorriRix.Pages;
using DorriRix.Services;
using DorriRix.Tools;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Media;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace DorriRix
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Static, so it outlives any one page instance; OnAppearing clears it before FillList
        /// refills it, keeping it in step with the database.
        /// </summary>
        public static ObservableCollection<ProfileViewModel> profileList = new ObservableCollection<ProfileViewModel>();
        /// <summary>
        /// Points at the most recently constructed page, so other code can reach it.
        /// </summary>
        public static MainPage shared = null;
        public BadgeView _badgeView;
        public bool isActive { get; set; }
        public static string NotificationCount { get; set; }
        public static Color NotificationColor { get; set; }
        /// <summary>
        /// Shared loading popup that OnQRClick pushes; Scanner and QRScanForLogin pop it only when
        /// this same instance is on the popup stack.
        /// </summary>
        public Loading _loadings = new Loading();
        public MainPage()
        {
            isActive = true;
            InitializeComponent();
            // FillList is async void, so the constructor carries on before the database read
            // completes and the list fills in later.
            FillList(profileList);
            ProfileList.ItemSelected += ProfileList_ItemSelected;
            // Starts at "1" and is replaced by the stored notification count in OnAppearing.
            NotificationCount = "1";
            NotificationColor = Color.Red;
            shared = this;
            // notBadge is defined in the XAML, so this assignment has to follow
            // InitializeComponent.
            _badgeView = notBadge;
        }

        /// <summary>
        /// Looks up the tapped profile by its displayed name and decrypts it into
        /// TempClass.profile. Profiles with a password open PasswordPopup first; others open
        /// ProfilePage directly.
        /// </summary>
        private async void ProfileList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                var item = e.SelectedItem as ProfileViewModel;
                TempClass.profile = await App.Database.GetProfileByNameAsync(item.ProfileName);
                TempClass.profile.ProfileInfoDecrypt();
                ((ListView)sender).SelectedItem = null;
                if (!String.IsNullOrEmpty(TempClass.profile.ProfilePass))
                    await Navigation.PushPopupAsync(new PasswordPopup(false, "", null, null));
                else
                    await Navigation.PushAsync(new ProfilePage());
            }
        }
        /// <summary>
        /// Adds one view model per stored profile whose name is not already in model. When
        /// ProfileName is null, ProfileId is shown instead.
        /// </summary>
        public async void FillList(ObservableCollection<ProfileViewModel> model)
        {
            foreach (Profile item in await App.Database.GetProfileAsync())
            {
                if (!model.Where(x => x.ProfileName == item.ProfileName).Any())
                    model.Add(new ProfileViewModel
                    {
                        ProfileName = item.ProfileName != null ? item.ProfileName : item.ProfileId
                    });
            }
            // Setting ItemsSource to null before reassigning forces the ListView to rebind; it
            // always shows the static profileList, whatever collection was passed in.
            ProfileList.ItemsSource = null;
            ProfileList.ItemsSource = profileList;
        }
        async void OnQRClick(object sender, EventArgs args)
        {
            try
            {
                await Navigation.PushPopupAsync(_loadings);
                // Depends on the row template: the tapped Image sits in a StackLayout whose child
                // at index 1 is the Label holding the profile name.
                var stackLayout = (StackLayout)((Image)sender).Parent;
                string profileName = ((Label)stackLayout.Children[1]).Text;
                TempClass.profile = await App.Database.GetProfileByNameAsync(profileName);
                TempClass.profile.ProfileInfoDecrypt();
                Profile profile = TempClass.profile;
                // With a password, the loading popup is closed and PasswordPopup continues in
                // "qrcode" mode. Without one, the scan starts with the loading popup still open,
                // and Scanner or QRScanForLogin closes it.
                if (!string.IsNullOrEmpty(profile.ProfilePass))
                {
                    await Navigation.PopPopupAsync();
                    TempClass.profile = profile;
                    await PopupNavigation.Instance.PushAsync(new PasswordPopup(false, "qrcode", null, TempClass.profile.ProfileName));
                }
                else
                {
                    Scanner("login", profileName);
                }
            }
            catch
            {
                // Any exception while loading or decrypting the profile closes the loading popup
                // and reports the profile info as invalid.
                await Navigation.PopPopupAsync();
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.InvalidProfileInfo, AppResources.OK);
            }
        }
        async void ButtonAdd_Clicked(object sender, EventArgs e)
        {
            // Adding a profile needs the network, so when offline only an alert is shown.
            if (CrossConnectivity.Current.IsConnected)
            {
                await Navigation.PushPopupAsync(new AddPopupFirst());
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.InternetError, AppResources.OK);
            }
        }
        async void QrCode_Clicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                Scanner("profile");
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.InternetError, AppResources.OK);
            }
        }
        /// <summary>
        /// A type of "profile" goes to QRScan; any other value goes to QRScanForLogin with
        /// profileName. If the camera permission is not yet granted, it is requested once. A
        /// refusal or a missing camera ends in an alert.
        /// </summary>
        public async void Scanner(string type, string profileName = "")
        {
            if (CrossMedia.Current.IsCameraAvailable)
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                if (status == PermissionStatus.Granted)
                {
                    if (type == "profile")
                        QRScan();
                    else
                        QRScanForLogin(profileName);
                }
                else
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                    if (results[Permission.Camera] == PermissionStatus.Granted)
                    {
                        if (type == "profile")
                            QRScan();
                        else
                            QRScanForLogin(profileName);
                    }
                    else
                    {
                        // The pop is guarded because QrCode_Clicked reaches Scanner without ever
                        // pushing _loadings.
                        if (PopupNavigation.Instance.PopupStack.Contains(_loadings))
                            await Navigation.PopPopupAsync();
                        await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.CameraNotAllow, AppResources.OK);
                    }
                }
            }
            else
            {
                if (PopupNavigation.Instance.PopupStack.Contains(_loadings))
                    await Navigation.PopPopupAsync();
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.CameraNotAccessible, AppResources.OK);
            }
        }
        /// <summary>
        /// Answers a login request. The scanned text, split on '|', must carry a reference code at
        /// index 1. A TOTP is built from the profile's SecretKey, OtpDigit and TimeStep, encrypted
        /// with ProfileId, and sent with that code through NotificationHelper.
        /// </summary>
        public async void QRScanForLogin(string profileName)
        {
            Loading _loading = new Loading();
            string refCode = "";
            var ScannerPage = new ZXingScannerPage
            {
                Title = "QR Code"
            };
            System.Threading.Thread.Sleep(1000);
            // Closes the loading popup that OnQRClick left open before the scanner page is shown.
            if (PopupNavigation.Instance.PopupStack.Contains(_loadings))
            {
                await Navigation.PopPopupAsync();
            }
            ScannerPage.OnScanResult += (result) =>
            {
                // Stopping scanning first keeps later frames from raising OnScanResult again while
                // the page closes.
                ScannerPage.IsScanning = false;
                // The navigation calls must run on the main thread, so the handler's work is
                // posted there.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();
                    await Navigation.PushPopupAsync(_loading);
                    try
                    {
                        // "A|B" yields "B"; text with no '|' throws, which closes the loading
                        // popup and shows the wrong-code alert.
                        refCode = result.Text.Split('|')[1];
                    }
                    catch
                    {
                        _loading.DisableRunning();
                        await Navigation.PopPopupAsync();
                        await DisplayAlert(AppResources.Alert, AppResources.WrongQrCode, AppResources.OK);
                        return;
                    }
                    // The profile is reloaded by name here, because TempClass.profile may have
                    // been replaced since the scan began.
                    TempClass.profile = await App.Database.GetProfileByNameAsync(profileName);
                    TempClass.profile.ProfileInfoDecrypt();
                    Profile profile = TempClass.profile;
                    string otp = Crypto.Process.Encrypt(Crypto.GenerateOTPs.GenerateTOTP(profile.SecretKey, profile.OtpDigit, profile.TimeStep), profile.ProfileId);
                    await NotificationHelper.SetNotificationStatusAsync(profile.ProfileId, refCode, otp);
                    _loading.DisableRunning();
                    await Navigation.PopPopupAsync();
                });
            };

            await Navigation.PushAsync(ScannerPage);
        }
        /// <summary>
        /// First step of adding a profile. The scanned text is stored in TempClass.qrText and
        /// checked by CheckProfileInfo. A null result means parsing or the service call threw.
        /// </summary>
        public async void QRScan()
        {
            Loading _loading = new Loading();
            var ScannerPage = new ZXingScannerPage
            {
                Title = string.Format(AppResources.Step, "1")
            };

            ScannerPage.OnScanResult += (result) =>
            {
                ScannerPage.IsScanning = false;
                TempClass.qrText = result.Text;
                ErrorModels response = null;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();
                    await Navigation.PushPopupAsync(_loading);
                    response = await CheckProfileInfo(TempClass.qrText);
                    // The loading popup is closed before any alert or next popup appears.
                    _loading.DisableRunning();
                    await Navigation.PopPopupAsync();
                    if (response == null)
                    {
                        await DisplayAlert(AppResources.Alert, AppResources.WrongQrCode, AppResources.OK);
                        return;
                    }
                    // 1 means the profile was restored and the password step follows, using
                    // PassReq. 2 means the profile service returned an error code, which is
                    // converted to a message. 3 means a credential without the "ID:" prefix,
                    // handled by AddPopupTwo. 4 means an empty credential result or one containing
                    // "ERROR".
                    switch (response.ErrorCode)
                    {
                        case 1:
                            await Navigation.PushPopupAsync(new AddPopupThree(TempClass.PassReq, string.Format(AppResources.Step, "2")));
                            break;
                        case 2:
                            await DisplayAlert(AppResources.Alert, TempClass.ConvertErrorCode(response.ErrorString), AppResources.OK);
                            break;
                        case 3:
                            await Navigation.PushPopupAsync(new AddPopupTwo());
                            break;
                        case 4:
                            await DisplayAlert(AppResources.Alert, AppResources.InvalidProfileInfo + response.ErrorString, AppResources.OK);
                            break;
                        default:
                            break;
                    }
                });
            };

            await Navigation.PushAsync(ScannerPage);
        }
        /// <summary>
        /// Expects '|'-separated text with the profile id at index 1 and a stamp at index 2, as in
        /// "x|P|S". Both are stored in TempClass and used to request a credential. Any exception,
        /// including fewer than three fields, returns null.
        /// </summary>
        public async Task<ErrorModels> CheckProfileInfo(string qrText)
        {
            try
            {
                ErrorModels model = new ErrorModels();
                string[] result = qrText.Split('|');
                var profileId = result[1];
                var profileStamp = result[2];
                TempClass.ProfileID = profileId;
                TempClass.StampID = profileStamp;
                ServiceHelper _serviceHelper = new ServiceHelper();
                var profileCred = await _serviceHelper.GetProfileCredentialAsync(profileId, profileStamp);
                // An empty result, or one containing "ERROR", gives code 4 with the raw result as
                // the error string.
                if (!string.IsNullOrEmpty(profileCred.CreateProfileCredentialResult) && !profileCred.CreateProfileCredentialResult.Contains("ERROR"))
                {
                    // A non-empty result shorter than three characters throws here and ends in the
                    // null return.
                    if (profileCred.CreateProfileCredentialResult.Substring(0, 3) == "ID:")
                    {
                        TempClass.ProfilePass = "PROFILE_KEY_PLACEHOLDER";
                        // The text after "ID:" is decrypted with TempClass.ProfilePass, and the
                        // resulting credential is used to fetch the profile.
                        TempClass.Credential = Crypto.Process.Decrypt(profileCred.CreateProfileCredentialResult.Substring(3), TempClass.ProfilePass);
                        var profile = await App.ProfileSoapService.GetProfile(TempClass.Credential);
                        // An empty ErrorCode is treated as success.
                        if (profile.ErrorCode == "")
                        {
                            Profile restoreProfile = new Profile();
                            restoreProfile.ProfileInfoDecrypt(profile);
                            // Only the value "1" means a password is required.
                            TempClass.PassReq = restoreProfile.PassReq == "1";
                            TempClass.profile = restoreProfile;
                            model.ErrorCode = 1;
                            return model;
                        }
                        else
                        {
                            model.ErrorCode = 2;
                            model.ErrorString = profile.ErrorCode;
                            return model;
                        }
                    }
                    else
                    {
                        // Without the "ID:" prefix, the raw result is kept as the credential and
                        // DownPassReq is set for AddPopupTwo.
                        TempClass.DownPassReq = true;
                        TempClass.Credential = profileCred.CreateProfileCredentialResult;
                        model.ErrorCode = 3;
                        return model;
                    }
                }
                else
                {
                    model.ErrorCode = 4;
                    model.ErrorString = profileCred.CreateProfileCredentialResult;
                    return model;
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Runs on each return to the page: removes stale notifications, refreshes the badge and
        /// rebuilds the profile list.
        /// </summary>
        protected override async void OnAppearing()
        {
            var notifications = await App.Database.GetNotificationsAsync();
            foreach (var item in notifications)
            {
                DateHelper.ConvertDate(item.Date, out DateTime result);
                // A notification dated 10:00 is deleted once the current time passes 10:01.
                if (DateTime.Now.CompareTo(result.AddMinutes(1)) > 0)
                {
                    await App.Database.DeleteNotificationByRefCodeAsync(item.RefCode);
                }
            }
            // Counted after the deletions, so the badge reflects only the notifications that
            // remain.
            int notiCount = App.Database.GetNotificationCount();

            NotificationCount = Convert.ToString(notiCount);

            // A zero count hides the badge rather than showing "0".
            if (notiCount == 0)
            {
                notBadge.IsVisible = false;
            }
            else
            {
                notBadge.IsVisible = true;
                notBadge.Text = NotificationCount;
            }
            // Clearing first lets FillList rebuild the list from the database, so deleted profiles
            // disappear from it.
            profileList.Clear();
            FillList(profileList);
        }

        /// <summary>
        /// Each of these three handlers opens its popup over the page.
        /// </summary>
        private async void NotifyButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new NotificationListPopup());
        }

        private async void Language_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new LanguagePopup());
        }

        private async void Information_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new Information());
        }
    }
}
