/*
 * Draws two radial gauges on SkiaSharp canvases. Each gauge is a transparent background arc with a
 * red arc on top, and the red arc's sweep follows a slider's value. Both methods run the same
 * steps: size progressUtils from the surface dimensions, clear the canvas, build a square box
 * centred horizontally, then stroke both arcs from the shared startAngle. Both methods read the
 * fields uPadding, side, radialGaugeWidth, startAngle and sweepAngle, so changing one changes both
 * gauges. The only difference between them is the slider they read.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace VGamepad
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Paints the gauge driven by sweepAngleSlider2; any exception thrown while drawing is
        /// caught and discarded.
        /// </summary>
        private async Task CanvasView2_PaintSurface()
        {
            try
            {
                SKImageInfo info = args.Info;
                SKSurface surface = args.Surface;
                SKCanvas canvas = surface.Canvas;

                // Runs before the getFactoredHeight and getFactoredWidth calls that size the box
                // and the stroke.
                progressUtils.setDevice(info.Height * 7, info.Width * 7);
                canvas.Clear();

                // Integer division floors odd widths, so a width of 401 gives a centre of 200.
                int centerX = info.Width / 2;
                float topPadding = progressUtils.getFactoredHeight(uPadding);
                float radius = progressUtils.getFactoredHeight(side);
                int left = (int)(centerX - radius);
                int top = (int)topPadding;
                int right = (int)(centerX + radius);
                // Bottom is top plus twice the radius, so the box is square and the arc is
                // circular. For example, width 400, radius 150 and padding 20 give the box (50,
                // 20, 350, 320).
                int bottom = (int)(radius + radius + topPadding);

                using SKPaint emptyPaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Color.Transparent.ToSKColor(),
                    StrokeWidth = progressUtils.getFactoredWidth(radialGaugeWidth),
                    StrokeCap = SKStrokeCap.Round
                };
                using SKPaint progressPaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Color.Red.ToSKColor(),
                    StrokeWidth = progressUtils.getFactoredWidth(radialGaugeWidth),
                    StrokeCap = SKStrokeCap.Round
                };
                SKRect rect = new SKRect(left, top, right, bottom);
                using SKPath path = new SKPath();
                // Skia angles are in degrees and positive sweeps run clockwise. This arc is drawn
                // first so the red arc paints over it.
                path.AddArc(rect, startAngle, sweepAngle);
                canvas.DrawPath(path, emptyPaint);
                using SKPath path2 = new SKPath();
                // The slider value is used directly as degrees, so a value of 90 draws a quarter
                // circle clockwise from startAngle.
                path2.AddArc(rect, startAngle, (float)sweepAngleSlider2.Value);
                canvas.DrawPath(path2, progressPaint);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Paints the gauge driven by sweepAngleSlider1 with the same geometry and paints as the
        /// other gauge.
        /// </summary>
        private async Task CanvasView_PaintSurface()
        {
            try
            {
                SKImageInfo info = args.Info;
                SKSurface surface = args.Surface;
                SKCanvas canvas = surface.Canvas;

                progressUtils.setDevice(info.Height * 7, info.Width * 7);
                canvas.Clear();

                int centerX = info.Width / 2;
                float topPadding = progressUtils.getFactoredHeight(uPadding);
                float radius = progressUtils.getFactoredHeight(side);
                int left = (int)(centerX - radius);
                int top = (int)topPadding;
                int right = (int)(centerX + radius);
                int bottom = (int)(radius + radius + topPadding);

                using SKPaint emptyPaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Color.Transparent.ToSKColor(),
                    StrokeWidth = progressUtils.getFactoredWidth(radialGaugeWidth),
                    StrokeCap = SKStrokeCap.Round
                };
                using SKPaint progressPaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Color.Red.ToSKColor(),
                    StrokeWidth = progressUtils.getFactoredWidth(radialGaugeWidth),
                    StrokeCap = SKStrokeCap.Round
                };
                SKRect rect = new SKRect(left, top, right, bottom);
                using SKPath path = new SKPath();
                path.AddArc(rect, startAngle, sweepAngle);
                canvas.DrawPath(path, emptyPaint);
                using SKPath path2 = new SKPath();
                // This slider read is the only line that differs from the sweepAngleSlider2 gauge.
                path2.AddArc(rect, startAngle, (float)sweepAngleSlider1.Value);
                canvas.DrawPath(path2, progressPaint);
            }
            catch
            {
            }
        }
    }
}
