using System;
using System.Timers;
using DorriRix.Crypto;
using DorriRix.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorriRix.Tools;

namespace DorriRix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        public static int time;
        public static int remainingTime;
        public static double progressStep;
        Timer timer;
        public Profile profile = TempClass.profile;

        public ProfilePage()
        {
            if (TempClass.profile == null)
            {
                Navigation.PopAsync();

            }
            else
            {

                InitializeComponent();

                if (TempClass.profile.LogoPath.Length == 216)
                {
                    profile.ProfileInfoDecrypt();
                }


                if (profile.LogoPath.Length == 216)
                {
                    profile.ProfileInfoDecrypt();
                }
                
                timer = new Timer();
                profileNameSurname.Text = AppResources.Dear + profile.NameSurname;
                remainingTime = CalculateTime();
                timerLabel.Text = remainingTime.ToString() + AppResources.PassRefresh_Text;
                timerProgress.ProgressColor = Color.FromHex("ff5300");
            }
        }
        public void timerElapsed(object o, EventArgs e)
        {
            // System.Timers raises Elapsed on a thread-pool thread, so UI changes are marshalled
            // to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                timerProgress.Progress += progressStep;
                timerLabel.Text = remainingTime.ToString() + AppResources.PassRefresh_Text;
            });
            // A position inside the period lower than at the last tick means a new period has
            // begun, even when a tick skipped its first second, so the code is regenerated then.
            int lastTime = time;
            CalculateTime();
            if (time < lastTime)
            {
                GenerateOTP();
                progressStep = 1.0 / remainingTime;
            }
        }
        public int CalculateTime()
        {
            if (TempClass.profile.LogoPath.Length == 216)
            {
                profile.ProfileInfoDecrypt();
            }


            if (profile.LogoPath.Length == 216)
            {
                profile.ProfileInfoDecrypt();
            }

            // TimeStep must convert to a positive integer. Zero makes the modulo throw
            // DivideByZeroException.
            int step = Convert.ToInt32(profile.TimeStep);

            // Seconds since the Unix epoch, modulo the step, give the position inside the current
            // period. For example, a step of 30 at second 95 gives time 5 and remainingTime 25.
            time = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds % step;

            remainingTime = step - time;
            return remainingTime;
        }
        void GenerateOTP()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The bar restarts from empty together with each new code.
                timerProgress.Progress = 0;
                totpLabel.Text = GenerateOTPs.GenerateTOTP(profile.SecretKey, profile.OtpDigit, profile.TimeStep);
            });
        }
        async void Settings_Clicked(System.Object sender, System.EventArgs e)
        {
            await Application.Current.MainPage.Navigation.PushAsync(new SettingsPage());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            profileLogo.Source = ImageSource.FromUri(new Uri(profile.LogoPath));
            // The code and the bar start again for the current period, which may have changed
            // while the page was hidden. Each tick adds this step, so the bar fills by the
            // period's end. For example, 25 seconds left gives 0.04 per tick.
            progressStep = 1.0 / CalculateTime();
            GenerateOTP();
            timer.Interval = 1000;
            timer.Enabled = true;
            // Removing first keeps a single subscription when the page appears again.
            timer.Elapsed -= new ElapsedEventHandler(timerElapsed);
            timer.Elapsed += new ElapsedEventHandler(timerElapsed);
            timer.Start();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Ticking stops while the page is hidden, and OnAppearing restarts it.
            timer.Enabled = false;
            timer.Stop();
        }
    }
}
