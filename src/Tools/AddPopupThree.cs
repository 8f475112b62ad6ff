/*
 * Runs the naming step of adding a profile: a popup asks for a profile name and, when a password
 * is required, a numeric password entered twice. The constructor builds one of two layouts from
 * isPassRequire, but Submit_Clicked chooses its checks from the shared TempClass.PassReq. Both
 * expect TempClass.profile to be filled in already, as AddPopupFirst does on its code 1 path. On a
 * valid submit, the name and any password are written onto TempClass.profile and the popup closes.
 * An encrypted Profile built from it is then saved to the local database, its name is appended to
 * MainPage.profileList, and App.SendNotificationToken is called. Each failed check shows an alert
 * on the main page and leaves the popup open for another try.
 */
using DorriRix.CustomControls;
using DorriRix.Models;
using System;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DorriRix.Tools
{
    public class AddPopupThree : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// This entry is present in both layouts; its text becomes the profile's name once it
        /// passes the empty-name and duplicate-name checks.
        /// </summary>
        public CustomEntry profileName { get; set; }
        /// <summary>
        /// This entry is created only when the constructor's isPassRequire is true; in the
        /// name-only layout, this and reProfilePass stay unset.
        /// </summary>
        public CustomEntry profilePass { get; set; }
        public CustomEntry reProfilePass { get; set; }
        /// <summary>
        /// The button is created in both layouts, and OnAppearing attaches the click handler to it
        /// rather than the constructor.
        /// </summary>
        public Button submit { get; set; }

        /// <summary>
        /// stepName is shown as the caption, so the caller sets the step number; AddPopupFirst
        /// passes step 2. The two branches build the same frame, divider, heading and name row, and
        /// differ only in the password rows and the row that holds the button.
        /// </summary>
        public AddPopupThree(bool isPassRequire, string stepName) {
            // Tapping the background does not dismiss this popup.
            CloseWhenBackgroundIsClicked = false;
            if (isPassRequire)
            {
                Frame mainFrame = new Frame
                {
                    CornerRadius = 10,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };

                Label stepText = new Label
                {
                    Text = stepName,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.FromHex("#ff5300"),
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(5)
                };

                BoxView mainBox = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 1,
                    Color = Color.FromHex("#ff5300")
                };

                Label mainLabel = new Label
                {
                    Text = AppResources.ProfileInfoEnter,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                };

                // As in the first step, one row and one column are declared, and the grid supplies
                // the extra rows and columns for the children placed below.
                RowDefinition row0 = new RowDefinition { Height = GridLength.Auto };
                ColumnDefinition column0 = new ColumnDefinition { Width = GridLength.Star };

                RowDefinitionCollection rows = new RowDefinitionCollection();
                ColumnDefinitionCollection columns = new ColumnDefinitionCollection();

                rows.Add(row0);
                columns.Add(column0);
                Grid grid = new Grid { RowDefinitions = rows, ColumnDefinitions = columns, Margin = new Thickness(0, 10, 0, 0) };

                Label profileNameText = new Label
                {
                    Text = AppResources.ProfileName,
                    TextColor = Color.Black,
                    Margin = new Thickness(0, 20, 0, 0),
                    FontAttributes = FontAttributes.Bold,
                };

                profileName = new CustomEntry
                {
                    CornerRadius = 12,
                    IsCurvedCornersEnabled = true,
                    BorderColor = Color.FromHex("#ff5300"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    HeightRequest = 45,
                    FontSize = 17,
                    TextColor = Color.Black,
                    WidthRequest = 50
                };

                Label profilePassText = new Label
                {
                    Text = AppResources.ProfilePass,
                    TextColor = Color.Black,
                    Margin = new Thickness(0, 20, 0, 0),
                    FontAttributes = FontAttributes.Bold,
                };

                // The entry is masked and numeric; Submit_Clicked requires it to match
                // reProfilePass and to be at least six characters long.
                profilePass = new CustomEntry
                {
                    CornerRadius = 12,
                    IsCurvedCornersEnabled = true,
                    BorderColor = Color.FromHex("#ff5300"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    HeightRequest = 45,
                    FontSize = 17,
                    TextColor = Color.Black,
                    WidthRequest = 50,
                    IsPassword = true,
                    Keyboard = Keyboard.Numeric
                };

                Label profileRePassText = new Label
                {
                    Text = AppResources.ProfilePassRepeat,
                    TextColor = Color.Black,
                    Margin = new Thickness(0, 20, 0, 0),
                    FontAttributes = FontAttributes.Bold,
                };

                reProfilePass = new CustomEntry
                {
                    CornerRadius = 12,
                    IsCurvedCornersEnabled = true,
                    BorderColor = Color.FromHex("#ff5300"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    HeightRequest = 45,
                    FontSize = 17,
                    TextColor = Color.Black,
                    WidthRequest = 50,
                    IsPassword = true,
                    Keyboard = Keyboard.Numeric
                };

                submit = new Button
                {
                    CornerRadius = 12,
                    BackgroundColor = Color.Gray,
                    Text = AppResources.Create,
                    TextColor = Color.White,
                };

                // The column comes before the row in these calls: the name goes in row 0, the
                // password in row 1, its repeat in row 2, and the button in row 3.
                grid.Children.Add(profileNameText, 0, 0);
                grid.Children.Add(profileName, 1, 0);

                grid.Children.Add(profilePassText, 0, 1);
                grid.Children.Add(profilePass, 1, 1);

                grid.Children.Add(profileRePassText, 0, 2);
                grid.Children.Add(reProfilePass, 1, 2);

                grid.Children.Add(submit, 1, 3);

                var stackLayout = new StackLayout
                {
                    BackgroundColor = Color.White,
                    WidthRequest = 300,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };

                stackLayout.Children.Add(stepText);
                stackLayout.Children.Add(mainBox);
                stackLayout.Children.Add(mainLabel);
                stackLayout.Children.Add(grid);

                mainFrame.Content = stackLayout;
                this.Content = mainFrame;
            }
            else {
                // In the name-only layout, no password entries are created and the button moves up
                // to row 1.
                Frame mainFrame = new Frame
                {
                    CornerRadius = 10,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };

                Label stepText = new Label
                {
                    Text = stepName,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.FromHex("#ff5300"),
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(5)
                };

                BoxView mainBox = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 1,
                    Color = Color.FromHex("#ff5300")
                };

                Label mainLabel = new Label
                {
                    Text = AppResources.ProfileInfoEnter,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                };

                RowDefinition row0 = new RowDefinition { Height = GridLength.Auto };
                ColumnDefinition column0 = new ColumnDefinition { Width = GridLength.Star };

                RowDefinitionCollection rows = new RowDefinitionCollection();
                ColumnDefinitionCollection columns = new ColumnDefinitionCollection();

                rows.Add(row0);
                columns.Add(column0);
                Grid grid = new Grid { RowDefinitions = rows, ColumnDefinitions = columns, Margin = new Thickness(0, 10, 0, 0) };

                Label profileNameText = new Label
                {
                    Text = AppResources.ProfileName,
                    TextColor = Color.Black,
                    Margin = new Thickness(0, 20, 0, 0),
                    FontAttributes = FontAttributes.Bold,
                };

                profileName = new CustomEntry
                {
                    CornerRadius = 12,
                    IsCurvedCornersEnabled = true,
                    BorderColor = Color.FromHex("#ff5300"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    HeightRequest = 45,
                    FontSize = 17,
                    TextColor = Color.Black,
                    WidthRequest = 50
                };

                // This is the same button as in the password layout; its handler is attached later
                // in OnAppearing, not here.
                submit = new Button
                {
                    CornerRadius = 12,
                    BackgroundColor = Color.Gray,
                    Text = AppResources.Create,
                    TextColor = Color.White,
                };

                grid.Children.Add(profileNameText, 0, 0);
                grid.Children.Add(profileName, 1, 0);

                grid.Children.Add(submit, 1, 1);

                var stackLayout = new StackLayout
                {
                    BackgroundColor = Color.White,
                    WidthRequest = 300,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };

                stackLayout.Children.Add(stepText);
                stackLayout.Children.Add(mainBox);
                stackLayout.Children.Add(mainLabel);
                stackLayout.Children.Add(grid);

                mainFrame.Content = stackLayout;
                this.Content = mainFrame;
            }            
        }

        /// <summary>
        /// The handler is attached on appearing (removed first, so it is attached once), and the
        /// keyboard opens on the name field.
        /// </summary>
        protected override void OnAppearing()
        {
            profileName.Focus();
            submit.Clicked -= Submit_Clicked;
            submit.Clicked += Submit_Clicked;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: empty name, then a name
        /// already in the database, then, only when a password is required, both password fields
        /// filled, equal, and at least six characters long.
        /// </summary>
        private async void Submit_Clicked(object sender, EventArgs e)
        {
            if(!string.IsNullOrEmpty(profileName.Text))
            {
                // A non-null result for the same name means a stored profile already uses it, so a
                // duplicate is refused before anything is written.
                if (await App.Database.GetProfileByNameAsync(profileName.Text) != null)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.ProfileNameSameError, AppResources.OK);
                    return;
                }
                else 
                {
                    // The name is set before the password checks, so a failed password check
                    // leaves it on the shared profile; the next submit overwrites it.
                    TempClass.profile.ProfileName = profileName.Text;
                    // The shared flag, not the constructor argument, picks the path; the two agree
                    // when the popup is opened with TempClass.PassReq, as AddPopupFirst does.
                    if (TempClass.PassReq)
                    {
                        // If either field is empty, the PassEmptyError alert is shown before any
                        // comparison is made.
                        if (!string.IsNullOrEmpty(profilePass.Text) && !string.IsNullOrEmpty(reProfilePass.Text))
                        {
                            // String.Equals compares ordinally and case-sensitively, so the two
                            // entries must match character for character.
                            if (profilePass.Text.Equals(reProfilePass.Text))
                            {
                                // Length is counted in characters: 12345 fails with the length
                                // alert, and 123456 passes.
                                if (profilePass.Text.Length >= 6)
                                {
                                    TempClass.profile.ProfilePass = profilePass.Text;

                                    // The popup is closed before saving, so the save and the list
                                    // update happen after it is off screen.
                                    await Navigation.PopPopupAsync();

                                    // pr is built from TempClass.profile, and it is pr that is
                                    // encrypted and saved; the list entry below takes its name
                                    // from TempClass.profile.
                                    Profile pr = new Profile(TempClass.profile);
                                    pr.ProfileInfoEncrypt();
                                    await App.Database.SaveProfileAsync(pr);

                                    // Only the name goes into the ProfileViewModel added to
                                    // MainPage.profileList.
                                    MainPage.profileList.Add(new ProfileViewModel { ProfileName = TempClass.profile.ProfileName });

                                    // This is called only after the profile has been saved, on
                                    // both the password and the no-password paths.
                                    App.SendNotificationToken();
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PasswordLengthError, AppResources.OK);
                                    return;
                                }
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PasswordsNotMatch, AppResources.OK);
                                return;
                            }
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.PassEmptyError, AppResources.OK);
                            return;
                        }
                    }
                    else
                    {
                        // Without a password requirement, the save follows the same steps as the
                        // password path: close, build and encrypt a Profile, save it, add it to
                        // the list, and send the token.
                        await Navigation.PopPopupAsync();

                        Profile pr = new Profile(TempClass.profile);
                        pr.ProfileInfoEncrypt();
                        await App.Database.SaveProfileAsync(pr);

                        MainPage.profileList.Add(new ProfileViewModel { ProfileName = TempClass.profile.ProfileName });

                        App.SendNotificationToken();
                    }
                }                
            }
            else
            {
                // An empty or null name is rejected first, before the database or any password
                // field is checked.
                await Application.Current.MainPage.DisplayAlert(AppResources.Alert, AppResources.ProfileNameEmptyError, AppResources.OK);
            }
        }
    }
}
