/*
 * Supplies the window's notification pictures as static properties that all call one helper. Each
 * get builds a new 320 x 240 bitmap cleared to white, so every read allocates a fresh image that
 * the caller then owns. All twelve properties return identical content.
 */
using System.Drawing;

namespace Auto_Tuning.Properties
{
    /// <summary>
    /// The window's pictures. The art is missing, so each one is a blank placeholder.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// Only the Graphics is disposed here; the bitmap itself is returned undisposed for the
        /// caller to use.
        /// </summary>
        private static Bitmap Blank_Image()
        {
            Bitmap bmpImage = new Bitmap(320, 240);
            using (Graphics g = Graphics.FromImage(bmpImage))
            {
                g.Clear(Color.White);
            }
            return bmpImage;
        }

        /// <summary>
        /// Reading the same property twice gives two distinct objects, so comparing references
        /// cannot tell which picture is shown.
        /// </summary>
        internal static Bitmap WelroVikSOPTuning { get { return Blank_Image(); } }
        internal static Bitmap ScanChannel { get { return Blank_Image(); } }
        internal static Bitmap DontTouchTP { get { return Blank_Image(); } }
        internal static Bitmap TouchSweep { get { return Blank_Image(); } }
        internal static Bitmap DataCollectingWithTouch { get { return Blank_Image(); } }
        internal static Bitmap UnTouchSweep { get { return Blank_Image(); } }
        internal static Bitmap DataCollectingWithoutTouch { get { return Blank_Image(); } }
        internal static Bitmap MinimumTouch { get { return Blank_Image(); } }
        internal static Bitmap ProcessingData { get { return Blank_Image(); } }
        internal static Bitmap Blank { get { return Blank_Image(); } }
        internal static Bitmap UserStop { get { return Blank_Image(); } }
        internal static Bitmap ConnectionFail { get { return Blank_Image(); } }
    }
}
