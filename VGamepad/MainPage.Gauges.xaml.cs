using System.Threading.Tasks;
using Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace VGamepad
{
    public partial class MainPage : ContentPage
    {
        private async Task CanvasView2_PaintSurface()
        {
            try
            {
                SKImageInfo info = args.Info;
                SKSurface surface = args.Surface;
                SKCanvas canvas = surface.Canvas;

                progressUtils.setDevice(info.Height * 7, info.Width * 7);
                canvas.Clear();

                int centerX = info.Width / 2;
                float poi1 = progressUtils.getFactoredHeight(uPadding);
                float poi2 = progressUtils.getFactoredHeight(side);
                int poi3 = (int)(centerX - poi2);
                int poi4 = (int)(poi2 - poi2 + poi1);
                int poi5 = (int)(centerX + poi2);
                int poi6 = (int)(poi2 + poi2 + poi1);

                SKPaint paintE = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Color.Transparent.ToSKColor(),
                    StrokeWidth = progressUtils.getFactoredWidth(radialGaugeWidth),
                    StrokeCap = SKStrokeCap.Round
                };
                SKPaint paintP = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Color.Red.ToSKColor(),
                    StrokeWidth = progressUtils.getFactoredWidth(radialGaugeWidth),
                    StrokeCap = SKStrokeCap.Round
                };
                SKRect rect = new SKRect(poi3, poi4, poi5, poi6);
                SKPath path = new SKPath();
                path.AddArc(rect, startAngle, sweepAngle);
                canvas.DrawPath(path, paintE);
                SKPath path2 = new SKPath();
                path2.AddArc(rect, startAngle, (float)sweepAngleSlider2.Value);
                canvas.DrawPath(path2, paintP);
            }
            catch
            {
            }
        }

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
                float poi1 = progressUtils.getFactoredHeight(uPadding);
                float poi2 = progressUtils.getFactoredHeight(side);
                int poi3 = (int)(centerX - poi2);
                int poi4 = (int)(poi2 - poi2 + poi1);
                int poi5 = (int)(centerX + poi2);
                int poi6 = (int)(poi2 + poi2 + poi1);

                SKPaint paintE = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Color.Transparent.ToSKColor(),
                    StrokeWidth = progressUtils.getFactoredWidth(radialGaugeWidth),
                    StrokeCap = SKStrokeCap.Round
                };
                SKPaint paintP = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Color.Red.ToSKColor(),
                    StrokeWidth = progressUtils.getFactoredWidth(radialGaugeWidth),
                    StrokeCap = SKStrokeCap.Round
                };
                SKRect rect = new SKRect(poi3, poi4, poi5, poi6);
                SKPath path = new SKPath();
                path.AddArc(rect, startAngle, sweepAngle);
                canvas.DrawPath(path, paintE);
                SKPath path2 = new SKPath();
                path2.AddArc(rect, startAngle, (float)sweepAngleSlider1.Value);
                canvas.DrawPath(path2, paintP);
            }
            catch
            {
            }
        }
    }
}
