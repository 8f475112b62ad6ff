/*
 * Carries one notification as plain string properties; unlike NotificationModel it also keeps a
 * ProfileID and names the app field Application.
 */
namespace DorriRix.Models
{
   public class Notification
    {
        public string ProfileName { get; set; }
        public string ServiceType { get; set; }
        public string Date { get; set; }
        public string RefCode { get; set; }
        public string RequestIP { get; set; }
        public string ClientIP { get; set; }
        public string Username { get; set; }
        public string Application { get; set; }
        public string ProfileID { get; set; }
    }
}
