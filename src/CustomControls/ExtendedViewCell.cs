/*
 * Gives a Xamarin.Forms ViewCell a bindable SelectedBackgroundColor property, held in the cell's
 * bindable property store and defaulting to Color.Default.
 */
using Xamarin.Forms;


namespace DorriRix.CustomControls
{
    public class ExtendedViewCell : ViewCell
    {
        /// <summary>
        /// The registered name matches the wrapper property so that bindings can resolve it.
        /// </summary>
        public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create(propertyName: "SelectedBackgroundColor", returnType: typeof(Color), declaringType: typeof(ExtendedViewCell), defaultValue: Color.Default);

        public Color SelectedBackgroundColor
        {
            get { return (Color)GetValue(SelectedBackgroundColorProperty); }
            set { SetValue(SelectedBackgroundColorProperty, value); }
        }
    }
}
