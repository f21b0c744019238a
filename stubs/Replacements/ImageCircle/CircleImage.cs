// Stand-in for ImageCircle.Forms.Plugin (replacement written for this project): the circular image element and its Android renderer's Init.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
    }
}

namespace ImageCircle.Forms.Plugin.Droid
{
    public class ImageCircleRenderer
    {
        // The real Init only keeps the renderer from being linked away; nothing is painted here, so there is nothing to do.
        public static void Init()
        {
        }
    }
}
