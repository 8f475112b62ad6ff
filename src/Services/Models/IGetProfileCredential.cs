/*
 * Pairs a profile ID with a profile stamp ID, both as strings.
 */
namespace DorriRix.Services.Models
{
    public interface IGetProfileCredential
    {
        string ProfileId { get; set; }
        string ProfileStampId { get; set; }
    }
}
