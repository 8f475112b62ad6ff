/*
 * Holds a culture name, stored through ProfileDatabase's culture methods.
 */
namespace DorriRix.Models
{
    public class SelectedCulture
    {
        public string Culture { get; set; }
    }
}
