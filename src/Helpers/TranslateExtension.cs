/*
 * A XAML markup extension that looks up Text as a key in DorriRix.AppResources for the current
 * Plugin.Multilingual culture. The resource manager is built once, on first use. A null Text
 * yields an empty string. A key with no entry yields the key itself, so the raw key appears on
 * screen.
 */
using System;
using System.Globalization;
using System.Resources;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using System.Reflection;
using Plugin.Multilingual;

namespace DorriRix.Helpers
{
    [ContentProperty ("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        const string ResourceId = "DorriRix.AppResources";
        static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager>(() => new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));

        public string Text { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";
          
            CultureInfo ci = CrossMultilingual.Current.CurrentCultureInfo;

            var translation = resmgr.Value.GetString(Text, ci);
           
            if (translation == null)
            {
                translation = Text;
            }

            return translation;
        }
    }
}
