// Stand-in for the Xam.Plugin.Media package (not served by the registry): only the member the app
// calls. The phone stand-in's camera is always there.
namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static Media Current { get; } = new Media();
    }

    public class Media
    {
        public bool IsCameraAvailable => true;
    }
}
