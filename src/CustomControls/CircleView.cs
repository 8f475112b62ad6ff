/*
 * A BoxView subclass that adds nothing; its constructor only runs the base constructor.
 */
using Xamarin.Forms;

namespace DorriRix.CustomControls
{
    public class CircleView : BoxView
    {
        public CircleView()
        {
        }
    }
}
