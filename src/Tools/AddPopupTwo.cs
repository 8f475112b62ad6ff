/*
 * Shows the second step of adding a profile as a popup. The user types a password, which is used
 * to decrypt the stored credential and fetch the profile from the SOAP service. The constructor
 * only builds the layout, OnAppearing wires the submit button, Submit_Clicked moves between popups
 * and alerts, and CheckProfileInfo does the decryption and the service call. State passes through
 * static TempClass members: Credential is read as input, and ProfilePass, PassReq and profile are
 * filled here for the next step.
 */
using DorriRix.CustomControls;
using DorriRix.Helpers;
using DorriRix.Models;
using DorriRix.Services.Models;
using DorriRix.Crypto;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriRix.Tools
{
    public class AddPopupTwo : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Password entry, created in the constructor because OnAppearing focuses it and
        /// Submit_Clicked reads its text.
        /// </summary>
        public CustomEntry downPass { get; set; }
        public Button submit { get; set; }

        public AddPopupTwo()
        {
            Frame frame = new Frame
            {
                CornerRadius = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            Label stepLabel = new Label
            {
                Text = string.Format(AppResources.Step, "2"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#ff5300"),
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(5)
            };

            BoxView boxView = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.FromHex("#ff5300")
            };

            Label downPassLabel = new Label
            {
                Text = AppResources.DownPassLabel,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };

            RowDefinitionCollection rowDefinitionCollection = new RowDefinitionCollection();
            rowDefinitionCollection.Add(new RowDefinition() { Height = GridLength.Auto });

            ColumnDefinitionCollection columnDefinitionCollection = new ColumnDefinitionCollection();
            columnDefinitionCollection.Add(new ColumnDefinition() { Width = GridLength.Star });

            // Only one row and one column are defined, but children below are placed at column 1
            // and row 1 too, and the Grid adds implicit definitions for those cells.
            Grid grid = new Grid
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowDefinitions = rowDefinitionCollection,
                ColumnDefinitions = columnDefinitionCollection
            };

            Label downPassText = new Label
            {
                Text = AppResources.DownPass,
                TextColor = Color.Black,
                Margin = new Thickness(0, 20, 0, 0),
                FontAttributes = FontAttributes.Bold,
            };

            downPass = new CustomEntry
            {
                CornerRadius = 12,
                IsCurvedCornersEnabled = true,
                BorderColor = Color.FromHex("#ff5300"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 17,
                HeightRequest = 45,
                TextColor = Color.Black,
                WidthRequest = 50,
                IsPassword = true,
            };

            submit = new Button
            {
                BackgroundColor = Color.Gray,
                Text = AppResources.Create,
                TextColor = Color.White,
                CornerRadius = 12,
            };

            // The label and entry share row 0, with the entry in column 1; the submit button sits
            // under the entry in row 1.
            grid.Children.Add(downPassText, 0, 0);
            grid.Children.Add(downPass, 1, 0);
            grid.Children.Add(submit, 1, 1);

            StackLayout stackLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                WidthRequest = 300,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            stackLayout.Children.Add(stepLabel);
            stackLayout.Children.Add(boxView);
            stackLayout.Children.Add(downPassLabel);
            stackLayout.Children.Add(grid);
            frame.Content = stackLayout;
            Content = frame;
        }

        /// <summary>
        /// Focus goes to the password entry so the keyboard opens at once. The submit handler is
        /// attached here, on each appearance, not in the constructor; removing it first keeps one
        /// subscription.
        /// </summary>
        protected override void OnAppearing()
        {
            downPass.Focus();
            submit.Clicked -= Submit_Clicked;
            submit.Clicked += Submit_Clicked;
        }

        private async void Submit_Clicked(object sender, EventArgs e)
        {
            Loading loading = new Loading();
            downPass.Unfocus();
            // An empty or null entry only shows an alert and leaves this popup open so the user
            // can try again.
            if (string.IsNullOrEmpty(downPass.Text))
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.DownPassEmptyError, AppResources.OK);
            }
            else
            {
                // Stored before CheckProfileInfo runs, which reads it from TempClass as the
                // decryption key.
                TempClass.ProfilePass = downPass.Text;
                // This popup is closed before the loading popup is pushed, so the later pops in
                // this method remove the loading popup, and every outcome below ends with this
                // popup gone.
                await Navigation.PopPopupAsync();
                await Navigation.PushPopupAsync(loading);
                ErrorModels sonuc;
                // Any exception from the decryption or the service call closes the loading popup
                // and shows a download error instead of reaching the switch.
                try
                {
                    sonuc = await CheckProfileInfo();
                }
                catch (Exception)
                {
                    await Navigation.PopPopupAsync();
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.ErrorProfileDownload, AppResources.OK);
                    return;
                }
                await Navigation.PopPopupAsync();
                // Code 1 opens step three with the password-required flag stored by
                // CheckProfileInfo. Code 2 shows the service error converted by
                // TempClass.ConvertErrorCode. Code 3 means the password did not decrypt the
                // credential. Any other code shows nothing.
                switch (sonuc.ErrorCode)
                {
                    case 1:
                        await Navigation.PushPopupAsync(new AddPopupThree(TempClass.PassReq, string.Format(AppResources.Step, "3")));
                        break;
                    case 2:
                        await Application.Current.MainPage.DisplayAlert(AppResources.Alert, TempClass.ConvertErrorCode(sonuc.ErrorString), AppResources.OK);
                        break;
                    case 3:
                        await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.DownPassTrueError, AppResources.OK);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns ErrorCode 1, 2 or 3 as read by Submit_Clicked; only code 2 also sets
        /// ErrorString.
        /// </summary>
        public async Task<ErrorModels> CheckProfileInfo()
        {
            ErrorModels errorModels = new ErrorModels();
            // The decrypted text replaces TempClass.Credential itself, so the service call and
            // later steps use the decrypted value. An empty result is taken as a wrong password.
            TempClass.Credential = Process.Decrypt(TempClass.Credential, TempClass.ProfilePass);
            if (TempClass.Credential == "")
            {
                errorModels.ErrorCode = 3;
                return errorModels;
            }
            IProfile profileInfo = await App.ProfileSoapService.GetProfile(TempClass.Credential);
            // An empty service error code means success. PassReq becomes true only for the exact
            // string "1", so "0" or "" both give false.
            if (profileInfo.ErrorCode == "")
            {
                Profile profile = new Profile();
                profile.ProfileInfoDecrypt(profileInfo);
                TempClass.PassReq = profile.PassReq == "1";
                TempClass.profile = profile;
                errorModels.ErrorCode = 1;
                return errorModels;
            }
            else
            {
                errorModels.ErrorCode = 2;
                errorModels.ErrorString = profileInfo.ErrorCode;
                return errorModels;
            }
        }
    }
}
