/*
 * Draws a small count badge. A 20-by-20 grid stacks a circle and a centred white label in the same
 * cell, and both are bound to the view's own Text and BadgeColor. Setting either property later
 * therefore updates the badge without rebuilding its children.
 */
using DorriRix.CustomControls;
using Xamarin.Forms;

namespace DorriRix.Pages
{
    /// <summary>
    /// A count in a circle: a CircleView in BadgeColor under a Label showing Text.
    /// </summary>
    public class BadgeView : Grid
    {
        /// <summary>
        /// Text defaults to "0", so a new badge shows 0 until it is set.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(propertyName: "Text", returnType: typeof(string), declaringType: typeof(BadgeView), defaultValue: "0");

        public static readonly BindableProperty BadgeColorProperty = BindableProperty.Create(propertyName: "BadgeColor", returnType: typeof(Color), declaringType: typeof(BadgeView), defaultValue: Color.Default);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color BadgeColor
        {
            get { return (Color)GetValue(BadgeColorProperty); }
            set { SetValue(BadgeColorProperty, value); }
        }

        public BadgeView()
        {
            // A corner radius of 10 on a 20-unit square makes the CircleView a full circle, so the
            // size and the radius have to change together.
            HeightRequest = WidthRequest = 20;
            CircleView circle = new CircleView { CornerRadius = 10 };
            // Giving the binding source: this ties the child to this view's property, not to any
            // inherited BindingContext.
            circle.SetBinding(BoxView.ColorProperty, new Binding(nameof(BadgeColor), source: this));
            Label label = new Label { TextColor = Color.White, FontSize = 10, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            // Because of this order, the label is drawn above the circle in their shared cell.
            Children.Add(circle);
            Children.Add(label);
        }
    }
}
