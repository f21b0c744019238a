/*
 * Holds the device size given to setDevice and converts thousandths of it to pixels; for example,
 * 250 of a height of 2000 gives 500.
 */
namespace VGamepad
{
    // Scales gauge measures (given in thousandths) to the drawing surface.
    public class ProgressUtils
    {
        private int deviceHeight;
        private int deviceWidth;

        /// <summary>
        /// Call this first: until then both sizes are 0, so every result is 0.
        /// </summary>
        public void setDevice(int height, int width)
        {
            deviceHeight = height;
            deviceWidth = width;
        }

        public float getFactoredHeight(int value)
        {
            return value * deviceHeight / 1000f;
        }

        public float getFactoredWidth(int value)
        {
            return value * deviceWidth / 1000f;
        }
    }
}
