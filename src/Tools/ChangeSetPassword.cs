/*
 * Lets the user set a new profile password in a popup. Two numeric password entries must both be
 * filled, match, and be at least six characters long before the profile is encrypted and saved to
 * the local database. The constructor builds the layout, OnAppearing attaches the button handlers,
 * and Submit_Clicked runs the checks and the save. The code works on the shared TempClass.profile,
 * and on success it also pops the main navigation stack back to its root.
 */
using DorriRix.CustomControls;
using DorriRix.Models;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriRix.Tools
{
    public class ChangeSetPassword : Rg.Plugins.Popup.Pages.PopupPage
    {
        public CustomEntry oldPassword { get; set; }
        public CustomEntry newPassword { get; set; }
        public CustomEntry reNewPassword { get; set; }
        public Button submit { get; set; }
        public Button cancel { get; set; }
        public ChangeSetPassword()
        {
            // Tapping outside the popup does not dismiss it, so in this code the popup closes only
            // through Cancel or a successful save.
            CloseWhenBackgroundIsClicked = false;
            Frame frame = new Frame
            {
                CornerRadius = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            Label stepLabel = new Label
            {
                Text = AppResources.SetPassword,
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

            // One row and one column are defined; children placed at column 1 and rows 1 and 2
            // below get implicit definitions from the Grid.
            RowDefinitionCollection rowDefinitionCollection = new RowDefinitionCollection();
            rowDefinitionCollection.Add(new RowDefinition() { Height = GridLength.Auto });

            ColumnDefinitionCollection columnDefinitionCollection = new ColumnDefinitionCollection();
            columnDefinitionCollection.Add(new ColumnDefinition() { Width = GridLength.Star });

            Grid grid = new Grid
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowDefinitions = rowDefinitionCollection,
                ColumnDefinitions = columnDefinitionCollection
            };

            Label newPasswordLabel = new Label
            {
                Text = AppResources.ProfilePass,
                TextColor = Color.Black,
                Margin = new Thickness(0, 20, 0, 0),
                FontAttributes = FontAttributes.Bold,
            };

            // Keyboard.Numeric only selects the on-screen keyboard; Submit_Clicked does not check
            // that the text is made of digits.
            newPassword = new CustomEntry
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

            Label reNewPasswordLabel = new Label
            {
                Text = AppResources.ProfilePassRepeat,
                TextColor = Color.Black,
                Margin = new Thickness(0, 20, 0, 0),
                FontAttributes = FontAttributes.Bold,
            };

            reNewPassword = new CustomEntry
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
                BackgroundColor = Color.Gray,
                Text = AppResources.Create,
                TextColor = Color.White,
                CornerRadius = 12,
            };

            cancel = new Button
            {
                BackgroundColor = Color.Gray,
                Text = AppResources.Cancel,
                TextColor = Color.White,
                CornerRadius = 12,
            };

            // Each label sits to the left of its entry, and the last row holds Cancel on the left
            // and submit on the right.
            grid.Children.Add(newPasswordLabel, 0, 0);
            grid.Children.Add(newPassword, 1, 0);
            grid.Children.Add(reNewPasswordLabel, 0, 1);
            grid.Children.Add(reNewPassword, 1, 1);
            grid.Children.Add(submit, 1, 2);
            grid.Children.Add(cancel, 0, 2);

            StackLayout stackLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                WidthRequest = 300,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            stackLayout.Children.Add(stepLabel);
            stackLayout.Children.Add(boxView);
            stackLayout.Children.Add(grid);
            frame.Content = stackLayout;
            Content = frame;
        }

        /// <summary>
        /// Handlers are attached on each appearance, not in the constructor; removing them first
        /// keeps a single subscription when the popup appears again.
        /// </summary>
        protected override void OnAppearing()
        {
            newPassword.Focus();
            submit.Clicked -= Submit_Clicked;
            submit.Clicked += Submit_Clicked;
            cancel.Clicked -= Cancel_Clicked;
            cancel.Clicked += Cancel_Clicked;
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            // The pop is started but not awaited.
            Navigation.PopPopupAsync();
        }

        private async void Submit_Clicked(object sender, EventArgs e)
        {
            // The checks run in order, and the first failure shows its alert and leaves the popup
            // open: both fields filled, then an exact match, then the length. For example, "12345"
            // typed twice passes the match but fails the length check, and "123456" with "123457"
            // fails the match.
            if (!string.IsNullOrEmpty(newPassword.Text) && !string.IsNullOrEmpty(reNewPassword.Text))
            {
                if (newPassword.Text.Equals(reNewPassword.Text))
                {
                    // Length counts characters, so any six characters pass this check.
                    if (newPassword.Text.Length >= 6)
                    {
                        // The new password goes into a copy of the shared TempClass.profile, and
                        // into TempClass.profile itself only once the save below succeeds.
                        Profile profile = new Profile(TempClass.profile);
                        profile.ProfilePass = newPassword.Text;
                        // The copy is encrypted and saved; TempClass.profile itself is not passed
                        // to the save.
                        profile.ProfileInfoEncrypt();
                        // A result greater than zero counts as a successful save. Zero keeps the
                        // old password in TempClass.profile and shows the not-saved alert.
                        if (await App.Database.SaveProfileAsync(profile) > 0)
                        {
                            TempClass.profile.ProfilePass = newPassword.Text;
                            // On success the popup is closed first, then the main page's
                            // navigation returns to its root page, and only then is the saved
                            // message shown.
                            await Navigation.PopPopupAsync();
                            await Application.Current.MainPage.Navigation.PopToRootAsync();
                            await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PasswordSave, AppResources.OK);
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PasswordNotSave, AppResources.OK);
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PasswordLengthError, AppResources.OK);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PasswordsNotMatch, AppResources.OK);
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PassEmptyError, AppResources.OK);
            }
        }
    }
}
