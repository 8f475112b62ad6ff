/*
 * Shows a list of actions for the profile held in Tools.TempClass.profile and runs the one the
 * user picks. The constructor builds the list from the profile's password state. Selecting an item
 * is dispatched by its SettingsValue to one of three actions: deleting the profile, opening the
 * ChangeSetPassword popup, or removing the password. Deleting needs a connection: it removes the
 * local row, then creates a credential and logs the profile out on the server, and saves the
 * profile back if either step fails. The handlers reset the list selection on their normal paths
 * so that an item can be picked again.
 */
using DorriRix.CustomControls;
using DorriRix.Models;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriRix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// These are the rows bound to the list; SettingsValue is the code the selection handler
        /// switches on (1, 2 or 4).
        /// </summary>
        List<SettingsViewModel> model;
        public SettingsPage()
        {
            // A null ProfilePass offers the set-password option. A PassReq of "1" offers only
            // change, and any other PassReq value also offers removal with code 4.
            if (Tools.TempClass.profile.ProfilePass == null)
            {
                model = new List<SettingsViewModel>()
                {
                    new SettingsViewModel(){ SettingsName = AppResources.DeleteProfile, SettingsValue = 1},
                    new SettingsViewModel() { SettingsName = AppResources.SetPassword, SettingsValue = 2}
                };
            }
            else if(Tools.TempClass.profile.PassReq == "1")
            {
                model = new List<SettingsViewModel>()
                {
                    new SettingsViewModel(){ SettingsName = AppResources.DeleteProfile, SettingsValue = 1},
                    new SettingsViewModel() { SettingsName = AppResources.ChangePassword, SettingsValue = 2}
                };
            }
            else
            {
                model = new List<SettingsViewModel>()
                {
                    new SettingsViewModel(){ SettingsName = AppResources.DeleteProfile, SettingsValue = 1},
                    new SettingsViewModel() { SettingsName = AppResources.ChangePassword, SettingsValue = 2},
                    new SettingsViewModel() { SettingsName = AppResources.RemovePassword, SettingsValue = 4}
                };
            }
            // InitializeComponent must run first because it creates ProfileSettings; assigning
            // ItemsSource before it would hit a null field.
            InitializeComponent();
            ProfileSettings.ItemsSource = model;
            ProfileSettings.ItemSelected += ProfileSettings_ItemSelected;
        }

        /// <summary>
        /// Value 2 covers both setting and changing the password, since both lists open the same
        /// popup.
        /// </summary>
        private void ProfileSettings_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null raises this event again with a null item, which this
            // check ignores.
            if(e.SelectedItem != null)
            {
                switch((e.SelectedItem as SettingsViewModel).SettingsValue)
                {
                    case 1:
                        DeleteProfile();
                        break;
                    case 2:
                        ProfileSettings.SelectedItem = null;
                        // The popup push is not awaited, so the handler returns while the popup
                        // opens.
                        Navigation.PushPopupAsync(new Tools.ChangeSetPassword());
                        break;
                    case 4:
                        RemovePassword();
                        break;
                }
            }
        }

        /// <summary>
        /// The local row is deleted before the server logout, so a failed credential or logout
        /// saves the profile again (encrypted) before the error is shown.
        /// </summary>
        private async void DeleteProfile()
        {
            // The connection is checked first because the server logout below needs it; when
            // offline, nothing is deleted and an alert is shown instead.
            if (CrossConnectivity.Current.IsConnected)
            {
                if (await App.Current.MainPage.DisplayAlert(AppResources.DeleteProfile, AppResources.DeleteProfileQuestion, AppResources.Yes, AppResources.No))
                {
                    await Navigation.PushPopupAsync(new Tools.Loading());
                    // DeleteProfileAsync returns the number of deleted rows; a result of zero
                    // skips every server step.
                    if (await App.Database.DeleteProfileAsync(Tools.TempClass.profile) > 0)
                    {
                        try
                        {
                            // A credential built from ProfileId and CredentialToken is required
                            // before logout; a null result restores the profile and ends the delete
                            // with an error.
                            var rsp = await App.MobileProfileSoap.CreateCredential(Tools.TempClass.profile.ProfileId, Tools.TempClass.profile.CredentialToken);
                            if (rsp.CreateProfileCredentialResult != null)
                            {
                                var rs = await App.MobileProfileSoap.MobileProfileLogoutWS(rsp.CreateProfileCredentialResult);
                                // Only the exact string "OK" counts as success; the profile then
                                // stays deleted and the app returns to its root page.
                                if (rs.MobileProfileLogoutResults == "OK")
                                {
                                    await Navigation.PopPopupAsync();
                                    await App.Current.MainPage.Navigation.PopToRootAsync();
                                }
                                else
                                {
                                    // Here the shared TempClass profile itself is encrypted in
                                    // place and saved back, and the app returns to its root page
                                    // before the error is shown.
                                    Tools.TempClass.profile.ProfileInfoEncrypt();
                                    await App.Database.SaveProfileAsync(Tools.TempClass.profile);
                                    await Navigation.PopPopupAsync();
                                    await App.Current.MainPage.Navigation.PopToRootAsync();
                                    await App.Current.MainPage.DisplayAlert(AppResources.DeleteProfile, AppResources.ErrorDeleteProfile, AppResources.OK);
                                }
                            }
                            else
                            {
                                await RestoreDeletedProfile();
                            }
                        }
                        catch
                        {
                            await RestoreDeletedProfile();
                        }
                    }
                }
                // This runs whether the user confirmed or declined, so the row is unselected in
                // both cases.
                ProfileSettings.SelectedItem = null;
            }
            else
            {
                ProfileSettings.SelectedItem = null;
                await App.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.InternetError, AppResources.OK);
            }
        }

        /// <summary>
        /// Saves an encrypted copy of the profile back after a failed delete, so the profile in
        /// memory stays readable, and shows the error.
        /// </summary>
        private async Task RestoreDeletedProfile()
        {
            // This is reached from both the null-credential path and the exception path, after the
            // row was already removed locally; the save below puts it back.
            Profile restored = new Profile(Tools.TempClass.profile);
            restored.ProfileInfoEncrypt();
            await App.Database.SaveProfileAsync(restored);
            ProfileSettings.SelectedItem = null;
            await Navigation.PopPopupAsync();
            await App.Current.MainPage.DisplayAlert(AppResources.DeleteProfile, AppResources.ErrorDeleteProfile, AppResources.OK);
        }

        /// <summary>
        /// There is no connection check, because only the local database is written.
        /// </summary>
        private async void RemovePassword()
        {
            try
            {
                if (await App.Current.MainPage.DisplayAlert(AppResources.RemovePassword, AppResources.RemoveProfilePassQuestion, AppResources.Yes, AppResources.No))
                {
                    await Navigation.PushPopupAsync(new Tools.Loading());
                    // A copy of the shared TempClass profile is encrypted and saved, so a failed
                    // save leaves the profile in memory as it was.
                    var profile = new Profile(Tools.TempClass.profile);
                    // A null ProfilePass is the state the constructor treats as having no
                    // password.
                    profile.ProfilePass = null;
                    profile.ProfileInfoEncrypt();
                    // A positive row count means success; zero shows the failure alert and leaves
                    // this page open.
                    if(await App.Database.SaveProfileAsync(profile) > 0)
                    {
                        await Navigation.PopPopupAsync();
                        await App.Current.MainPage.Navigation.PopToRootAsync();
                        await App.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PassRemove_Success, AppResources.OK);
                    }
                    else
                    {
                        await Navigation.PopPopupAsync();
                        await App.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PassRemove_Failed, AppResources.OK);
                    }
                }
                // This also runs when the user declines, so the row can be chosen again.
                ProfileSettings.SelectedItem = null;
            }
            catch
            {
                // An exception from the prompt, the copy, the encryption or the save reports the
                // same failure as a zero row count.
                await Navigation.PopPopupAsync();
                await App.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PassRemove_Failed, AppResources.OK);
            }
        }
    }
}
