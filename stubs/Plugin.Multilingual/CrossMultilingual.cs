// Stand-in for the Plugin.Multilingual package (not served by the registry): only the members the
// app calls. Setting the culture sets the current culture and UI culture of this thread and of
// every thread started after, so AppResources and TranslateExtension follow it.
using System.Globalization;

namespace Plugin.Multilingual
{
    public static class CrossMultilingual
    {
        public static Multilingual Current { get; } = new Multilingual();
    }

    public class Multilingual
    {
        public CultureInfo CurrentCultureInfo
        {
            get { return CultureInfo.CurrentUICulture; }
            set
            {
                CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = value;
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = value;
            }
        }
    }
}
