/*
 * Lets the user pick Turkish or English in a popup. The choice is saved in SettingsHelper.Language
 * and applied as the current culture of the multilingual plugin, then an alert is shown before the
 * popup closes. Both buttons follow the same steps and differ only in the language code.
 */
using DorriRix.CustomControls;
using DorriRix.Helpers;
using Plugin.Multilingual;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriRix.Tools
{
    public class LanguagePopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public Button TRButton { get; set; }
        public Button ENButton { get; set; }
        public LanguagePopup()
        {
            Frame frame = new Frame
            {
                CornerRadius = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            // Button texts are read from AppResources when the popup is built, so a language
            // change does not relabel this instance.
            TRButton = new Button
            {
                Text = AppResources.Turkish,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            ENButton = new Button
            {
                Text = AppResources.English,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            StackLayout stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                WidthRequest = 280,
                HeightRequest = 120,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            stackLayout.Children.Add(TRButton);
            stackLayout.Children.Add(ENButton);
            frame.Content = stackLayout;
            // Handlers are attached once in the constructor, so each instance has one subscription
            // per button.
            TRButton.Clicked += TRButton_Clicked;
            ENButton.Clicked += ENButton_Clicked;
            Content = frame;
        }
        private void ENButton_Clicked(object sender, EventArgs e)
        {
            SettingsHelper.Language = "en";
            // The stored code is read back. If it comes back empty the current culture is kept;
            // otherwise a CultureInfo is built from it, such as "en".
            CrossMultilingual.Current.CurrentCultureInfo = string.IsNullOrEmpty(SettingsHelper.Language)
               ? CrossMultilingual.Current.CurrentCultureInfo
               : new CultureInfo(SettingsHelper.Language);
            // Alert is async void and not awaited, so the popup starts closing right after the
            // alert appears, without waiting for OK.
            Alert();
            Navigation.PopPopupAsync();
        }

        private void TRButton_Clicked(object sender, EventArgs e)
        {
            SettingsHelper.Language = "tr";
            CrossMultilingual.Current.CurrentCultureInfo = string.IsNullOrEmpty(SettingsHelper.Language)
                ? CrossMultilingual.Current.CurrentCultureInfo
                : new CultureInfo(SettingsHelper.Language);
            Alert();
            Navigation.PopPopupAsync();
        }
        private async void Alert()
        {
            // MainPage is reached through null-conditional access, and Task.WhenAll wraps the
            // single alert task.
            await Task.WhenAll(Application.Current?.MainPage?.DisplayAlert(AppResources.Alert, AppResources.WarningLanguageResetAPP, AppResources.OK));
        }
    }
}
