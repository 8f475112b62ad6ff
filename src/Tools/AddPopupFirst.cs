/*
 * Runs the first step of adding a profile: a popup collects a profile number and a stamp code,
 * stores them in the shared TempClass values, and asks the service for a credential.
 * Submit_Clicked checks the two fields, replaces this popup with a Loading popup, and calls
 * CheckProfileInfo. CheckProfileInfo fills TempClass.Credential, PassReq and profile as side
 * effects and returns a code. The click handler then pops the loading popup and, depending on the
 * code, opens AddPopupThree, opens AddPopupTwo, or shows an alert on the main page.
 * TempClass.ProfileID and StampID must be set before CheckProfileInfo runs, because it reads them
 * rather than taking parameters.
 */
using DorriRix.Models;
using DorriRix.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using DorriRix.CustomControls;

namespace DorriRix.Tools
{
    public class AddPopupFirst : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// OnAppearing focuses this entry, and Submit_Clicked reads its text as the profile ID.
        /// </summary>
        public CustomEntry profileNumber { get; set; }
        public Button submit { get; set; }
        /// <summary>
        /// Submit_Clicked reads this text as the stamp ID; empty text stops the submit with an
        /// alert.
        /// </summary>
        public CustomEntry stampNumber { get; set; }

        /// <summary>
        /// Builds the whole layout in code: a frame holding a step caption for step 1, a one-unit
        /// orange divider, a heading, and a grid of labelled entries with the submit button below
        /// them.
        /// </summary>
        public AddPopupFirst()
        {
            Frame mainFrame = new Frame { 
                CornerRadius = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            Label stepText = new Label { 
                Text=string.Format(AppResources.Step, "1"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#ff5300"),
                FontSize = 14,
                FontAttributes=FontAttributes.Bold,
                Margin = new Thickness(5)
            };

            BoxView mainBox = new BoxView {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.FromHex("#ff5300") };

            Label mainLabel = new Label { 
                Text = AppResources.AddPopupFirstLabel, 
                VerticalTextAlignment=TextAlignment.Center, 
                HorizontalOptions=LayoutOptions.Center,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
            };

            // Only one auto-height row and one star column are declared; the children placed at
            // column 1 and rows 1 and 2 below rely on the Grid adding the extra rows and columns
            // implicitly.
            RowDefinition row0 = new RowDefinition { Height = GridLength.Auto };
            ColumnDefinition column0 = new ColumnDefinition { Width = GridLength.Star };

            RowDefinitionCollection rows = new RowDefinitionCollection();
            ColumnDefinitionCollection columns = new ColumnDefinitionCollection();

            rows.Add(row0);
            columns.Add(column0);
            Grid grid = new Grid { RowDefinitions = rows, ColumnDefinitions = columns, Margin=new Thickness(0,10,0,0)  };

            Label profileNumberText = new Label { 
                Text = AppResources.ProfileNumber, 
                TextColor=Color.Black,
                Margin = new Thickness(0, 20, 0, 0),
                FontAttributes = FontAttributes.Bold,
            };

            profileNumber = new CustomEntry {
                CornerRadius = 12,
                IsCurvedCornersEnabled = true,
                BorderColor = Color.FromHex("#ff5300"),
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 45,
                FontSize = 17,
                TextColor = Color.Black,
                WidthRequest = 50
            };

            Label stampNumberText = new Label
            {
                Text = AppResources.StampCode,
                TextColor = Color.Black,
                Margin = new Thickness(0, 20, 0, 0),
                FontAttributes = FontAttributes.Bold,
            };

            stampNumber = new CustomEntry {
                CornerRadius=12,
                IsCurvedCornersEnabled=true,
                BorderColor= Color.FromHex("#ff5300"),
                HorizontalTextAlignment=TextAlignment.Center,
                HeightRequest=45,
                FontSize = 17,
                TextColor=Color.Black,
                WidthRequest=50
            };

            submit = new Button {
                CornerRadius=12,
                BackgroundColor=Color.Gray,
                Text=AppResources.Create,
                TextColor=Color.White,
            };

            // Grid.Children.Add takes the column before the row, so labels sit in column 0 and
            // entries in column 1 of the same row.
            grid.Children.Add(profileNumberText, 0, 0);
            grid.Children.Add(profileNumber, 1, 0);

            grid.Children.Add(stampNumberText, 0, 1);
            grid.Children.Add(stampNumber, 1, 1);

            // The button goes in row 2 under the entries, leaving column 0 of that row empty.
            grid.Children.Add(submit, 1, 2);

            var stackLayout = new StackLayout {
                BackgroundColor = Color.White,
                WidthRequest=300,
                VerticalOptions=LayoutOptions.Center,
                HorizontalOptions=LayoutOptions.Center
            };

            stackLayout.Children.Add(stepText);
            stackLayout.Children.Add(mainBox);
            stackLayout.Children.Add(mainLabel);
            stackLayout.Children.Add(grid);

            mainFrame.Content = stackLayout;
            this.Content = mainFrame;
        }

        protected override void OnAppearing() {
            profileNumber.Focus();            
            // Detaching before attaching keeps exactly one Clicked handler even when the popup
            // appears more than once, so one tap never submits twice.
            submit.Clicked -= Submit_Clicked;
            submit.Clicked += Submit_Clicked;
        }

        private async void Submit_Clicked(object sender, EventArgs e)
        {
            // The loading popup is created before validation but shown only after both fields
            // pass.
            var loading= new Loading();
            profileNumber.Unfocus();

            // Checks stop at the first empty field: an empty profile number alerts and returns
            // without looking at the stamp code, and null text is treated the same as empty text.
            if (string.IsNullOrEmpty(profileNumber.Text))
            {
                await DisplayAlert(AppResources.Alert, AppResources.ProfileNumberEmptyError, AppResources.OK);
                return;
            }
            else if(string.IsNullOrEmpty(stampNumber.Text))
            {
                await DisplayAlert(AppResources.Alert, AppResources.StampCodeEmptyError, AppResources.OK);
                return;
            }

            // CheckProfileInfo reads these shared values, so they must be stored before it is
            // called.
            TempClass.ProfileID = profileNumber.Text;
            TempClass.StampID = stampNumber.Text;
            // This popup is removed before the loading popup is pushed, so each outcome below only
            // has to pop the loading popup.
            await Navigation.PopPopupAsync();

            await this.Navigation.PushPopupAsync(loading);

            // CheckProfileInfo only returns codes 1 to 4. Any other code would leave the loading
            // popup open; a failed service call takes code 4, the download error.
            ErrorModels info;
            try
            {
                info = await CheckProfileInfo();
            }
            catch (Exception)
            {
                info = new ErrorModels { ErrorCode = 4 };
            }
            // Each handled code first pops the loading popup; codes 3 and 4 then alert on the main
            // page because this popup is already gone.
            switch (info.ErrorCode)
            {
                case 1:
                    await Navigation.PopPopupAsync();
                    // PassReq, set by CheckProfileInfo on the code 1 path, decides whether the
                    // next popup asks for a password as well as a name; that popup is labelled as
                    // step 2.
                    await Navigation.PushPopupAsync(new AddPopupThree(TempClass.PassReq, string.Format(AppResources.Step, "2")));
                    break;
                case 2:
                    await Navigation.PopPopupAsync();
                    await Navigation.PushPopupAsync(new AddPopupTwo());
                    break;
                case 3:
                    await Navigation.PopPopupAsync();
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.ProfileInfoTrueError, AppResources.OK);
                    break;
                case 4:
                    await Navigation.PopPopupAsync();
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.ErrorProfileDownload, AppResources.OK);
                    break;
                default:

                    break;
            }
        }

        /// <summary>
        /// Calls the credential service with the stored IDs and branches on the text it returns.
        /// Its findings are written into TempClass, not into the returned model, which carries only
        /// the code and, for code 4, the service's error string.
        /// </summary>
        public async Task<ErrorModels> CheckProfileInfo() {
            // 1 -> Downloaded
            // 2 -> Not downloaded
            // 3 -> Wrong id or stamp id
            // 4 -> Profile infos incorrect

            var returnModel = new ErrorModels();

            ServiceHelper service = new ServiceHelper();
            var profileCred = await service.GetProfileCredentialAsync(TempClass.ProfileID, TempClass.StampID);

            // A null or empty result, or any result containing ERROR, falls through to code 3
            // without touching TempClass.
            if (!string.IsNullOrEmpty(profileCred.CreateProfileCredentialResult) && 
                !profileCred.CreateProfileCredentialResult.Contains("ERROR")) {
                // The first three characters choose the branch. For a result such as ID:xyz, the
                // text after the prefix, xyz, is decrypted into the credential. Any other
                // successful text is stored unchanged as the credential and returns code 2.
                if (profileCred.CreateProfileCredentialResult.Substring(0, 3) == "ID:")
                {
                    TempClass.ProfilePass = "PROFILE_KEY_PLACEHOLDER";
                    TempClass.Credential = Crypto.Process.Decrypt(profileCred.CreateProfileCredentialResult.Substring(3), "PROFILE_KEY_PLACEHOLDER");

                    // The decrypted credential is sent to the profile service, and an empty
                    // ErrorCode in its reply is the only success signal checked.
                    var profileInfo = await App.ProfileSoapService.GetProfile(TempClass.Credential);
                    if (profileInfo.ErrorCode == "")
                    {
                        var profile = new Profile();
                        // ProfileInfoDecrypt fills the new Profile from the service reply before
                        // its PassReq value is read.
                        profile.ProfileInfoDecrypt(profileInfo);

                        // Only the exact string 1 turns password entry on; any other value,
                        // including an empty one, leaves it off.
                        TempClass.PassReq = profile.PassReq == "1";
                        TempClass.profile = profile;

                        returnModel.ErrorCode = 1;
                        return returnModel;
                    }
                    else {                        
                        returnModel.ErrorCode = 4;
                        returnModel.ErrorString = profileInfo.ErrorCode;
                        return returnModel;
                    }
                }
                else
                {
                    // On this branch DownPassReq is set to true, and PassReq and profile are not
                    // assigned.
                    TempClass.DownPassReq = true;
                    TempClass.Credential = profileCred.CreateProfileCredentialResult;

                    returnModel.ErrorCode = 2;
                    return returnModel;
                }
            }
            else
            {
                returnModel.ErrorCode = 3;
                return returnModel;
            }
        }
    }
}
