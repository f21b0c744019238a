// Stand-in for SkiaSharp.Views.Forms (replacement written for this project): InvalidateSurface raises PaintSurface on a real SkiaSharp surface of the view's size.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>
        /// Paints at once on an offscreen surface that is disposed when the handlers return, unlike
        /// SkiaSharp, which redraws the on-screen view later.
        /// </summary>
        public void InvalidateSurface()
        {
            var info = new SKImageInfo(Math.Max(1, (int)Width), Math.Max(1, (int)Height));
            using (SKSurface surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            }
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color)
        {
            return new SKColor(ToByte(color.R), ToByte(color.G), ToByte(color.B), ToByte(color.A));
        }

        static byte ToByte(double component)
        {
            return (byte)Math.Round(Math.Clamp(component, 0, 1) * 255);
        }
    }
}
