// Stand-in for the phone: it loads the app as a phone platform would (creates App, starts it and
// shows its MainPage), gives pages their lifecycle, shows alerts and popups as text, and hands the
// app typed taps, push notifications and camera scans. It draws nothing.
using DorriRix;
using DorriRix.Helpers;
using DorriRix.Pages;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace Phone
{
    public class Phone
    {
        static UiThread ui;
        readonly StringBuilder log = new StringBuilder();
        readonly List<Action<string>> actions = new List<Action<string>>();
        AlertArguments openAlert;
        App app;

        NavigationPage Navigation => (NavigationPage)app.MainPage;

        /// <summary>Starts the app against the MFA server at serverAddress; returns its first screen.</summary>
        public string Start(string serverAddress)
        {
            if (ui == null)
            {
                ui = new UiThread();
                Device.PlatformServices = new PlatformServices(ui);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            }
            ui.Print = Print;
            ui.Invoke(() =>
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(typeof(Phone), Page.AlertSignalName);
                MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Phone), Page.AlertSignalName, (page, alert) => Alert(alert));
                DorriRix.Services.ServiceHelper.endpointAddress = new EndpointAddress(serverAddress);
                App.NotificationToken = "phone-push-token";
                app = new App();
                Application.Current = app;
                Navigation.IsPlatformEnabled = true;
                Navigation.Pushed += (s, e) => Shown(e.Page, Navigation.Navigation.NavigationStack.Reverse().Skip(1).FirstOrDefault());
                Navigation.Popped += (s, e) => Shown(Navigation.CurrentPage, e.Page);
                Navigation.PoppedToRoot += (s, e) => Shown(Navigation.CurrentPage, ((PoppedToRootEventArgs)e).PoppedPages.ToArray());
                app.SendStart();
                Shown(Navigation.CurrentPage);
                return 0;
            });
            return Do("");
        }

        static void Shown(Page shown, params Page[] hidden)
        {
            foreach (Page page in hidden.Where(p => p != null))
                page.SendDisappearing();
            shown.IsPlatformEnabled = true;
            shown.SendAppearing();
        }

        void Print(string line)
        {
            lock (log)
                log.AppendLine(line);
        }

        void Alert(AlertArguments alert)
        {
            Print($"alert: {alert.Title}: {alert.Message} [{(alert.Accept == null ? alert.Cancel : alert.Accept + "/" + alert.Cancel)}]");
            // Here an alert that has only a cancel button resolves as cancelled at once. On a real
            // device, Xamarin.Forms keeps the DisplayAlert task pending until the user dismisses
            // the alert.
            if (alert.Accept == null)
                alert.SetResult(false);
            else
                openAlert = alert;
        }

        /// <summary>Carries out one command line; returns what was printed since, then the screen.</summary>
        public string Do(string line)
        {
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0] : "";
            try
            {
                switch (command)
                {
                    case "tap":
                    case "type":
                        Action<string> action = actions[int.Parse(words[1]) - 1];
                        Run(() => action(words.Length > 2 ? words[2] : ""));
                        break;
                    case "back":
                        Run(() =>
                        {
                            if (PopupNavigation.Instance.PopupStack.Count > 0)
                            {
                                if (!PopupNavigation.Instance.PopupStack.Last().SendBackButtonPressed())
                                    PopupNavigation.Instance.PopAsync();
                            }
                            else
                                Navigation.SendBackButtonPressed();
                        });
                        break;
                    case "outside":
                        Run(() => PopupNavigation.Instance.PopupStack.Last().SendBackgroundClick());
                        break;
                    case "yes":
                    case "no":
                        AlertArguments alert = openAlert;
                        openAlert = null;
                        Run(() => alert.SetResult(command == "yes"));
                        break;
                    case "scan":
                        Run(() => ((ZXingScannerPage)Navigation.CurrentPage).Scan(line.Trim().Substring(5)));
                        break;
                    case "push":
                        Push(words[1], line.Trim().Split(' ').Skip(2).Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => (object)(p.Length > 1 ? p[1] : "")));
                        break;
                    case "wait":
                        Thread.Sleep(int.Parse(words[1]));
                        break;
                    case "":
                        break;
                    default:
                        Print("unknown command: " + command);
                        break;
                }
            }
            catch (Exception e)
            {
                Print("exception: " + e.GetBaseException().GetType().Name + ": " + e.GetBaseException().Message);
            }
            ui.WaitIdle(() => openAlert != null);
            return Screen();
        }

        void Run(Action action) => ui.Invoke(() => { action(); return 0; });

        void Run(Func<Task> work) => ui.Invoke(work).GetAwaiter().GetResult();

        /// <summary>A push notification arrives with data; see the README for the four kinds.</summary>
        void Push(string kind, Dictionary<string, object> data)
        {
            switch (kind)
            {
                case "show":
                    Run(() => (Task)NotificationHelper.ShowNotificationPopup(data));
                    break;
                case "save":
                    // The app is in the background when it arrives, and is opened again after.
                    Run(() => { app.SendSleep(); Navigation.CurrentPage.SendDisappearing(); NotificationHelper.SaveNotification(data); });
                    ui.WaitIdle(() => openAlert != null);
                    Run(() => { app.SendResume(); Navigation.CurrentPage.SendAppearing(); });
                    break;
                case "accept":
                    Run(() => (Task)NotificationHelper.AcceptNotification(data["profileId"] as string, data["reference"] as string, data));
                    break;
                case "reject":
                    Run(() => (Task)NotificationHelper.RejectNotification(data["profileId"] as string, data["reference"] as string, data));
                    break;
                default:
                    Print("push takes show, save, accept or reject");
                    break;
            }
        }

        /// <summary>The top popup if any, else the current page, as numbered text.</summary>
        public string Screen()
        {
            string screen = ui.Invoke(() =>
            {
                actions.Clear();
                var text = new StringBuilder();
                Page page = PopupNavigation.Instance.PopupStack.LastOrDefault() ?? Navigation.CurrentPage;
                text.AppendLine($"== {(page is PopupPage ? "popup " : "")}{page.GetType().Name} \"{page.Title}\"");
                foreach (ToolbarItem item in page.ToolbarItems)
                    Add(text, "", "toolbar " + (item.IconImageSource as FileImageSource)?.File, _ => ((IMenuItemController)item).Activate());
                Walk(text, (page as ContentPage)?.Content, "");
                return text.ToString();
            });
            lock (log)
            {
                screen = log + screen;
                log.Clear();
            }
            return screen;
        }

        void Add(StringBuilder text, string indent, string what, Action<string> action)
        {
            actions.Add(action);
            text.AppendLine($"{indent}[{actions.Count}] {what}");
        }

        void Walk(StringBuilder text, Element element, string indent)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case BadgeView badge:
                    text.AppendLine(indent + "badge " + badge.Text);
                    return;
                case Button button:
                    Add(text, indent, "button " + (button.Text ?? (button.ImageSource as FileImageSource)?.File), _ => ((IButtonController)button).SendClicked());
                    return;
                case Entry entry:
                    string shown = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                    Add(text, indent, $"entry \"{shown}\"", value => entry.Text = value);
                    return;
                case Label label:
                    if (!string.IsNullOrEmpty(label.Text))
                        text.AppendLine(indent + label.Text.Replace("\n", "\n" + indent));
                    return;
                case ProgressBar progress:
                    text.AppendLine($"{indent}progress {progress.Progress:0.00}");
                    return;
                case Image image:
                    var tap = image.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null)
                        Add(text, indent, "image " + (image.Source as FileImageSource)?.File, _ => tap.SendTapped(image));
                    return;
                case ListView list:
                    int index = 0;
                    foreach (object item in list.ItemsSource ?? new object[0])
                    {
                        Cell cell = list.TemplatedItems.ActivateContent(index++, item);
                        Add(text, indent, "row", _ => list.SelectedItem = item);
                        Walk(text, (cell as ViewCell)?.View, indent + "    ");
                    }
                    return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
                Walk(text, child, indent);
        }
    }
}
