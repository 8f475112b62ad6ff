/*
 * Returns a decrypted notification service address for a profile. Index 0 gives the primary
 * address, and any other index gives the secondary one, or an empty string when the secondary is
 * empty.
 */
using System.Threading.Tasks;
namespace DorriRix.Helpers
{
    public static class ProfileHelper
    {
        public static string GetProfileNotifAddress(string _profileID,int i)
        {
            Task<DorriRix.Models.Profile> profile = App.Database.GetProfileByProfileIDAsync(_profileID);
            profile.Result.ProfileInfoDecrypt();
            if (i==0)
            {
               return profile.Result.NotifServiceAddress;
            }
            else if(profile.Result.NotifServiceAddress2 != "")
            {
                return profile.Result.NotifServiceAddress2;
            }
            else
            {
                return "";
            }
        }
    }
}
