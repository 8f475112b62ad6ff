/*
 * Holds the string result returned by a mobile profile logout.
 */
namespace DorriRix.Services.Models
{
    public interface IMobileProfileLogoutResult
    {
        string MobileProfileLogoutResults { get; set; }
    }

}
