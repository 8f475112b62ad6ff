/*
 * Popup pages built in code: a loading spinner, a confirmation screen for one stored notification,
 * and a numeric password prompt, plus a static holder of shared values. PasswordPopup compares the
 * typed text with TempClass.profile.ProfilePass. Depending on how it was built, it then opens the
 * profile page, a NotificationScreen or the QR scanner. NotificationScreen sends an encrypted
 * answer through NotificationHelper: "0" for reject, or a fresh TOTP code for accept. On success
 * it deletes the stored notification by reference code and refreshes the count.
 * TempClass.isActiveNotification is set while a request is on screen and is cleared when it is
 * answered, dismissed or the password fails.
 */
namespace DorriRix.Tools
{
    using DorriRix.CustomControls;
    using DorriRix.Pages;
    using Rg.Plugins.Popup.Extensions;
    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Services;
    using System;
    using Xamarin.Forms;

    /// <summary>
    /// Spinner popup with a localized "Loading..." label. Callers push it before slow work and
    /// remove it afterwards with PopPopupAsync or PopAllPopupAsync.
    /// </summary>
    public class Loading : PopupPage
    {
        public Loading()
        {
            // A background tap cannot dismiss the spinner, so only the code that pushed it takes
            // it away.
            this.CloseWhenBackgroundIsClicked = false;
            isRunning = true;

            Frame loadingFrame = new Frame
            {
                CornerRadius = 10,
                WidthRequest = 300,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            ActivityIndicator loadingIndicator = new ActivityIndicator
            {
                Color = Color.Orange,
                IsRunning = isRunning,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            Label label = new Label
            {
                Text = AppResources.Loading + "...",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#ff5300"),
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(5, 5, 5, 5)
            };

            StackLayout loadingStackLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                WidthRequest = 300,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(5, 5, 5, 5),
                Children = {
                    loadingIndicator,
                    label
                }
            };

            loadingFrame.Content = loadingStackLayout;

            Content = loadingFrame;
        }

        /// <summary>
        /// Static, so every Loading instance shares one value, and each constructor sets it back to
        /// true.
        /// </summary>
        public static bool isRunning { get; set; }

        public void DisableRunning()
        {
            isRunning = false;
        }
    }

    /// <summary>
    /// Shows one notification's text with Reject and Accept buttons. The answer is sent for the
    /// ProfileID and RefCode given at construction.
    /// </summary>
    public class NotificationScreen : PopupPage
    {
        public Button btnAccept { get; set; }
        public Button btnReject { get; set; }

        public string ProfileID { get; set; }
        public string RefCode { get; set; }

        public Models.Profile Profile { get; set; }

        public NotificationScreen(string text, string _profileID, string _refCode)
        {
            ProfileID = _profileID;
            RefCode = _refCode;
            // Set as soon as the screen exists. It is cleared by the close icon and by either
            // button after an online attempt, but not when the offline alert is shown.
            TempClass.isActiveNotification = true;
            this.CloseWhenBackgroundIsClicked = false;

            Frame frame = new Frame
            {
                CornerRadius = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 300
            };


            Label header = new Label
            {
                Text = AppResources.ConfirmEntry,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#ff5300"),
                FontSize = 16,
            };

            Image close = new Image
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25,
                HeightRequest = 25,
                Source = "ic_clear.png",
                BackgroundColor = Color.Transparent
            };

            // The close image has no click event of its own, so a tap recognizer lets it act as a
            // button.
            TapGestureRecognizer tapCross = new TapGestureRecognizer();
            tapCross.Tapped += Cross_Clicked;
            close.GestureRecognizers.Add(tapCross);


            StackLayout Header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = {
                    header,
                    close
                }
            };

            BoxView boxView = new BoxView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.FromHex("#ff5300")
            };

            Image checkmark = new Image
            {
                Source = "check.png",
                HeightRequest = 80,
                WidthRequest = 80,
                Margin = new Thickness(0, 30, 0, 15)
            };

            Label textLabel = new Label
            {
                TextColor = Color.FromHex("#ff5300"),
                Text = text,
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Start
            };

            Grid grid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                        {
                            new RowDefinition { Height = GridLength.Auto },

                        },
                ColumnDefinitions = new ColumnDefinitionCollection
                        {
                            new ColumnDefinition { Width = GridLength.Star },
                        },
                VerticalOptions = LayoutOptions.End
            };


            Button Accept = new Button()
            {
                Text = AppResources.Accept,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#ff5300"),
                CornerRadius = 10
            };

            btnAccept = Accept;

            Button Reject = new Button()
            {
                Text = AppResources.Reject,
                TextColor = Color.FromHex("#ff5300"),
                BackgroundColor = Color.White
            };

            btnReject = Reject;

            // Reject goes in column 0 and Accept in column 1, both in the single row.
            grid.Children.Add(btnReject, 0, 0);
            grid.Children.Add(btnAccept, 1, 0);

            StackLayout frameContent = new StackLayout
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Children = {
                    Header,
                    boxView,
                    checkmark,
                    textLabel,
                    grid
                }
            };

            frame.Content = frameContent;
            Content = frame;
        }

        /// <summary>
        /// Closes only this top popup without sending an answer, so the notification stays stored
        /// and can be answered later.
        /// </summary>
        private void Cross_Clicked(object sender, EventArgs e)
        {
            TempClass.isActiveNotification = false;
            Navigation.PopPopupAsync();
        }

        /// <summary>
        /// Handlers are attached on every appearance, removed first so that a popup that appears
        /// twice still sends one answer per tap.
        /// </summary>
        protected override void OnAppearing()
        {
            btnAccept.Clicked -= BtnAccept_Clicked;
            btnAccept.Clicked += BtnAccept_Clicked;

            btnReject.Clicked -= BtnReject_Clicked;
            btnReject.Clicked += BtnReject_Clicked;
        }

        private async void BtnReject_Clicked(object sender, EventArgs e)
        {
            // Checked before anything else. When offline, only an alert appears, and this screen
            // and the flag stay as they are.
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                Loading load = new Loading();
                await Application.Current.MainPage.Navigation.PushPopupAsync(load);
                // The reject answer is the constant "0", passed through Encrypt together with the
                // profile ID, so the server receives the same kind of encrypted value as an
                // accept.
                string status = Crypto.Process.Encrypt("0", ProfileID);
                var reject = await Helpers.NotificationHelper.SetNotificationStatusAsync(ProfileID, RefCode, status);
                // On success the stored notification is deleted before the count is recalculated,
                // so the count no longer includes it. PopAllPopupAsync then closes both the
                // Loading popup and this screen.
                if (reject)
                {
                    await App.Database.DeleteNotificationByRefCodeAsync(RefCode);
                    Helpers.NotificationHelper.SetNotificationCount();
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                else
                {
                    // On failure both popups are closed and then the alert is shown. The database
                    // row is kept, so the request can still be answered.
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.RejectingError, AppResources.OK);
                }
                TempClass.isActiveNotification = false;
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.InternetError, AppResources.OK);
            }

        }

        private async void BtnAccept_Clicked(object sender, EventArgs e)
        {
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                
                // The profile is read and decrypted in place before its SecretKey, OtpDigit and
                // TimeStep are used. This lookup runs before the spinner is pushed.
                Profile = await App.Database.GetProfileByProfileIDAsync(ProfileID);
                Profile.ProfileInfoDecrypt();
                Loading load = new Loading();
                await Application.Current.MainPage.Navigation.PushPopupAsync(load);
                // The TOTP depends on the current time step, so it is generated right before the
                // request is sent. It is then encrypted with the profile ID, in the same way as
                // the reject answer.
                string code = Crypto.Process.Encrypt(Crypto.GenerateOTPs.GenerateTOTP(Profile.SecretKey, Profile.OtpDigit, Profile.TimeStep), ProfileID);
                var accepted = await Helpers.NotificationHelper.SetNotificationStatusAsync(ProfileID, RefCode, code);

                if (accepted)
                {
                    await App.Database.DeleteNotificationByRefCodeAsync(RefCode);
                    Helpers.NotificationHelper.SetNotificationCount();
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                else
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.AcceptingError, AppResources.OK);
                }
                TempClass.isActiveNotification = false;
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.InternetError, AppResources.OK);
            }

        }
    }

    /// <summary>
    /// Numeric password prompt. At construction, one of three handlers is attached to the OK
    /// button, and that choice decides what a correct password opens.
    /// </summary>
    public class PasswordPopup : PopupPage
    {
        public CustomEntry passwordText { get; set; }
        public Button submit { get; set; }
        public Models.NotificationModel notModel { get; set; }
        public PasswordPopup(bool Notification, string type = "", Models.NotificationModel model = null, string profileName = null)
        {
            // Set for a request only; the back button, background tap and a wrong password reset
            // it, and the request popup a right password opens keeps it set.
            if (Notification) TempClass.isActiveNotification = true;
            Frame outerFrame = new Frame
            {
                CornerRadius = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };


            Label profileNameLabel;
            // With no profile name a generic label is used; otherwise the name is inserted into a
            // localized format string.
            if (profileName == null)
            {
                profileNameLabel = new Label
                {
                    Text = AppResources.PasswordEntryLabel,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(10, 10, 10, 10)
                };
            }
            else
            {
                profileNameLabel = new Label
                {
                    Text = string.Format(AppResources.PasswordEntryLabelCustom, profileName),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(10, 10, 10, 10)
                };
            }

            // The label sits at column 0, row 0, the entry at column 1, row 0, and the button at
            // column 1, row 1.
            var Grid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Auto}
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = GridLength.Auto}
                },
                Margin = new Thickness(0, 10, 0, 0)
            };

            var Label = new Label
            {
                Text = AppResources.Password,
                Margin = new Thickness(0, 20, 0, 0),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };

            passwordText = new CustomEntry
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
                Keyboard = Keyboard.Numeric
            };

            submit = new Button
            {
                CornerRadius = 12,
                BackgroundColor = Color.Gray,
                Text = AppResources.OK,
                TextColor = Color.White,
            };

            Grid.Children.Add(Label, 0, 0);
            Grid.Children.Add(passwordText, 1, 0);
            Grid.Children.Add(submit, 1, 1);

            StackLayout stackLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                WidthRequest = 300,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Children = {
                    profileNameLabel,
                    Grid
                }
            };

            // Notification is tested first, so type is ignored when it is true. notModel is only
            // assigned here and stays null for the other two modes. Exactly one handler is
            // attached per popup.
            if (Notification)
            {
                notModel = model;

                submit.Clicked += NotificationSubmit_Clicked;
            }
            else if (type == "qrcode")
            {
                submit.Clicked += QrCodeSubmit_Clicked;
            }
            else
            {
                submit.Clicked += Submit_Clicked;
            }


            outerFrame.Content = stackLayout;
            Content = outerFrame;
        }

        protected override void OnAppearing()
        {
            // Focusing on appearance brings up the numeric keyboard without an extra tap.
            passwordText.Focus();
        }

        /// <summary>
        /// Each submit handler first closes this prompt and then pushes Loading. The second
        /// PopPopupAsync therefore removes Loading, which is by then the top popup.
        /// </summary>
        private async void Submit_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
            await Application.Current.MainPage.Navigation.PushPopupAsync(new Loading());

            // The null test comes first because calling Equals on a null Text would throw.
            // Equals(string) is an exact ordinal match, so "1234 " does not match "1234".
            if (passwordText.Text != null && passwordText.Text.Equals(TempClass.profile.ProfilePass))
            {
                await Navigation.PopPopupAsync();
                // The profile page is pushed onto the main page's navigation stack as a normal
                // page, not as a popup.
                await Application.Current.MainPage.Navigation.PushAsync(new ProfilePage());
            }
            else
            {
                await Navigation.PopPopupAsync();
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PasswordWrong, AppResources.OK);
            }
        }

        private async void NotificationSubmit_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
            await Application.Current.MainPage.Navigation.PushPopupAsync(new Loading());

            if (passwordText.Text != null && passwordText.Text.Equals(TempClass.profile.ProfilePass))
            {
                await Navigation.PopPopupAsync();
                // The screen's text is notModel.ToString(). The profile ID comes from
                // TempClass.profile rather than from the model. The flag set in the constructor
                // stays true while this screen is open.
                await PopupNavigation.Instance.PushAsync(new NotificationScreen(notModel.ToString(), TempClass.profile.ProfileId, notModel.RefCode), true);
            }
            else
            {
                await Navigation.PopPopupAsync();
                // A wrong password ends the request flow, so the flag is cleared before the alert.
                // The notification stays stored.
                TempClass.isActiveNotification = false;
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PasswordWrong, AppResources.OK);
            }
        }

        private async void QrCodeSubmit_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
            await Application.Current.MainPage.Navigation.PushPopupAsync(new Loading());

            if (passwordText.Text != null && passwordText.Text.Equals(TempClass.profile.ProfilePass))
            {
                await Navigation.PopPopupAsync();
                // Starts the scanner in "login" mode for the current profile's name. The call is
                // not awaited.
                MainPage.shared.Scanner("login", TempClass.profile.ProfileName);
            }
            else
            {
                await Navigation.PopPopupAsync();
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PasswordWrong, AppResources.OK);
            }
        }


        /// <summary>
        /// Dismissing with back clears the flag in every mode, which is a no-op when this popup
        /// never set it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            TempClass.isActiveNotification = false;
            return base.OnBackButtonPressed();
        }

        // Invoked when background is clicked
        protected override bool OnBackgroundClicked()
        {
            TempClass.isActiveNotification = false;
            return base.OnBackgroundClicked();

        }
    }

    /// <summary>
    /// Static holder for values shared across pages, which last as long as the app process. The
    /// popups here read profile and isActiveNotification.
    /// </summary>
    public static class TempClass
    {
        public static string ProfileName { get; set; }

        public static string ProfilePass { get; set; }

        public static string Credential { get; set; }

        public static string qrText { get; set; }

        public static bool PassReq { get; set; }

        public static Models.Profile profile { get; set; }

        public static bool DownPassReq { get; set; }

        public static string ProfileID { get; set; }

        public static string StampID { get; set; }

        /// <summary>
        /// A plain static field that the popups write directly.
        /// </summary>
        public static bool isActiveNotification;

        public static bool PassIsTrue;

        /// <summary>
        /// Maps "ERROR:008" to the localized profile download message. Every other code, including
        /// null, gives an empty string.
        /// </summary>
        public static string ConvertErrorCode(string code)
        {
            string returnCode = "";
            if (code == "ERROR:008")
            {
                returnCode = AppResources.ProfileDownError;
            }
            return returnCode;
        }
    }
}
