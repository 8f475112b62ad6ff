/*
 * Shows a read-only about popup with the app name, a company line, the version and a web address.
 * All of these are fixed text except the version, which is read from Xamarin.Essentials AppInfo.
 * Everything is built in the constructor, and no handlers are attached.
 */
using DorriRix.CustomControls;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriRix.Tools
{
    public class Information : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// These labels are set only in the constructor and are not read or changed after the
        /// layout is built.
        /// </summary>
        Label title, appName, version, url;

        [Obsolete]
        public Information()
        {
            Frame frame = new Frame
            {
                CornerRadius = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            appName = new Label
            {
                Text = "Calnenia MFA®",
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };

            title = new Label
            {
                Text = "Calnenia Grup Yazılım",
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            url = new Label
            {
                Text = "www.calnenia.example",
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            // On iOS, BuildString follows "Version :" and VersionString follows "Build:". Other
            // platforms use the opposite order.
            if (Device.RuntimePlatform == Device.iOS)
            {
                version = new Label
                {

                    Text = "Version : " + AppInfo.BuildString + " Build:" + AppInfo.VersionString,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                };
            }
            else
            {
                version = new Label
                {

                    Text = "Version : " + AppInfo.VersionString + " Build:" + AppInfo.BuildString,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                };
            }

            // The four labels stack vertically in a block centered inside the frame, with a
            // requested size of 280 by 80.
            StackLayout stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                WidthRequest = 280,
                HeightRequest = 80,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            stackLayout.Children.Add(appName);
            stackLayout.Children.Add(title);
            stackLayout.Children.Add(version);
            stackLayout.Children.Add(url);
            frame.Content = stackLayout;
            Content = frame;
        }
    }
}
