using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace WelriRa
{
    /// <summary>
    /// Drawing settings shared by every renderer, so gauges look the same in the designer, the
    /// preview and the rendered video.
    /// </summary>
    public static class ImageManager
    {
        public static void SetGraphicsOptions(Graphics graphics)
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            graphics.CompositingQuality = CompositingQuality.HighQuality;
            graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
        }
    }
}
