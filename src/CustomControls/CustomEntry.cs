/*
 * Adds three bindable properties to an Entry: a corner radius, a flag for curved corners and a
 * border colour. Each CLR property only reads and writes its BindableProperty, so bindings, styles
 * and code all share one stored value.
 */
using Xamarin.Forms;

namespace DorriRix.CustomControls
{
    /// <summary>
    /// An Entry whose border colour and rounded corners are bindable, for the platform renderer to
    /// draw.
    /// </summary>
    public class CustomEntry : Entry
    {
        /// <summary>
        /// The property names given here must match the CLR properties below, because XAML and
        /// bindings resolve them by name. The value type is int, so a bound source must supply
        /// whole numbers.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(propertyName: "CornerRadius", returnType: typeof(int), declaringType: typeof(CustomEntry), defaultValue: 0);

        public static readonly BindableProperty IsCurvedCornersEnabledProperty = BindableProperty.Create(propertyName: "IsCurvedCornersEnabled", returnType: typeof(bool), declaringType: typeof(CustomEntry), defaultValue: false);

        /// <summary>
        /// With Color.Default as the default, the property holds no explicit colour until one is
        /// set.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(propertyName: "BorderColor", returnType: typeof(Color), declaringType: typeof(CustomEntry), defaultValue: Color.Default);

        public int CornerRadius
        {
            get { return (int)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public bool IsCurvedCornersEnabled
        {
            get { return (bool)GetValue(IsCurvedCornersEnabledProperty); }
            set { SetValue(IsCurvedCornersEnabledProperty, value); }
        }

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }
    }
}
