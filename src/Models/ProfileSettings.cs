/*
 * Two plain view models: one carries a profile name, the other a named setting with an integer
 * value.
 */
using System;

namespace DorriRix.Models
{
    #region ViewModels
    public class ProfileViewModel
    {
        #region Properties
        public String ProfileName { get; set; }
        #endregion
    }
    public class SettingsViewModel
    {
        #region Properties
        public string SettingsName { get; set; }
        public int SettingsValue { get; set; }
        #endregion
    }
    #endregion
}
