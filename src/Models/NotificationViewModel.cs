/*
 * Pairs a notification message with its reference code and profile ID.
 */
namespace DorriRix.Models
{
   public class NotificationViewModel
    {
        public string RefCode { get; set; }
        public string ProfileID { get; set; }
        public string Message { get; set; }
    }
}
