/*
 * Shows a popup listing stored notifications, newest first, and opens a notification's details
 * when its row is tapped. OnAppearing empties the shared collection and refills it from the
 * database, linking each notification to its profile by name. Tapping a row loads that profile and
 * notification, then either opens a password popup or goes straight to the notification screen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using DorriRix.Models;
using DorriRix.Tools;
using DorriRix.Helpers;

namespace DorriRix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationListPopup
    {
        /// <summary>
        /// Static, so every instance of the popup shares it; OnAppearing clears and refills it each
        /// time.
        /// </summary>
        public static ObservableCollection<NotificationViewModel> model = new ObservableCollection<NotificationViewModel>();
        public NotificationListPopup()
        {
            InitializeComponent();
            NotificationHelper.SetNotificationCount();
            notificationListView.ItemSelected += NotificationListView_ItemSelected;
        }

        async void NotificationListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises this event again with a null item, and
            // this check makes that second call do nothing.
            if (e.SelectedItem != null)
            {
                var item = e.SelectedItem as NotificationViewModel;
                // Clearing the selection lets the same row be tapped again, since the event only
                // fires when the selection changes.
                notificationListView.SelectedItem = null;
                var profile = App.Database.GetProfileByProfileIDAsync(item.ProfileID);
                // Result blocks until the profile lookup finishes, so ProfileInfoDecrypt runs
                // before ProfilePass is read below.
                profile.Result.ProfileInfoDecrypt(); 
                var notification = await App.Database.GetNotificationAsync(item.RefCode);
                // A profile with a non-empty ProfilePass goes to PasswordPopup and is kept in
                // TempClass.profile; any other profile opens NotificationScreen directly.
                if (!String.IsNullOrEmpty(profile.Result.ProfilePass))
                {
                    TempClass.profile = profile.Result;
                    NotificationModel newNotif = new NotificationModel(profile.Result.ProfileName, notification.ServiceType, notification.Date, item.RefCode, notification.ClientIP, notification.RequestIP, notification.Username, notification.Application);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PasswordPopup(true, "", newNotif, TempClass.profile.ProfileName), true);
                }
                else
                {
                    NotificationModel newNotif = new NotificationModel(profile.Result.ProfileName, notification.ServiceType, notification.Date, item.RefCode, notification.ClientIP, notification.RequestIP, notification.Username, notification.Application);
                    await Navigation.PushPopupAsync(new NotificationScreen(newNotif.ToString(), item.ProfileID, item.RefCode), true);
                }
            }
        }

        public async void FillNotification( ObservableCollection<NotificationViewModel> model)
        {
            List<Notification> notList = await App.Database.GetNotificationsAsync();
            notList = notList.OrderByDescending(x => x.Date).ToList();
            if(notList.Count != 0)
            {
                foreach (Notification item in notList)
                {
                    // A RefCode already in the collection is skipped, so when RefCodes repeat only
                    // the newest entry appears.
                    if (model.Where(x => x.RefCode == item.RefCode).Count() == 0)
                    {
                        var profile = await App.Database.GetProfileByNameAsync(item.ProfileName);
                        model.Add(new NotificationViewModel()
                        { 
                            ProfileID = profile.ProfileId,
                            RefCode = item.RefCode, 
                            Message = String.Format(AppResources.NotificationMessageText2, item.ProfileName, item.RefCode, item.Date, item.Application),
                        });
                    }
                }
            }
            // Clearing ItemsSource before setting it again makes the list rebind to the
            // collection.
            notificationListView.ItemsSource = null;
            notificationListView.ItemsSource = model;
        }

        protected override void OnAppearing()
        {
            model.Clear();
            // This call is not awaited, so rows are added after OnAppearing has returned.
            FillNotification(model);
        }

        void Notification_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }
    }
}
