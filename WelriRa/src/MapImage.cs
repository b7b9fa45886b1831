/*
 * Draws a data file's GPS track, or a built-in sample loop when no file or columns are given, into
 * a bitmap of the requested size. The constructor reads each row's X and Y and finds their extent,
 * skipping NaN rows. It then picks one scale for both axes so the track fits inside a pen-width
 * margin and places it by the alignments. The stored minX, minY, scale and offsets are shared by
 * Translate and every public coordinate method, which map positions of any data file into this
 * bitmap's pixel space.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace WelriRa
{
    /// <summary>
    /// The GPS track of a data file drawn to a bitmap, scaled to fit with its aspect kept and placed
    /// by the alignment. Consecutive segments alternate the even and odd pens. Pixel positions
    /// returned here have Y growing upward, so callers flip them against MapBitmap.Height.
    /// </summary>
    public class MapImage : IDisposable
    {
        public enum HorizontalAlignment
        {
            Left,
            Center,
            Right
        }

        public enum VerticalAlignment
        {
            Top,
            Center,
            Bottom
        }

        /// <summary>
        /// Number of segments in the sample loop; it gets one more point than this so the last
        /// point repeats the first and the loop closes.
        /// </summary>
        private const int SAMPLE_POINT_COUNT = 200;

        private Bitmap mapBitmap;
        private DataProfile logger;
        private int xColumnIndex;
        private int yColumnIndex;
        /// <summary>
        /// Lower corner of the valid points' extent; Translate subtracts it, so that corner lands
        /// at the offsets.
        /// </summary>
        private double minX;
        private double minY;
        private double scale;
        private double offsetX;
        private double offsetY;

        /// <summary>
        /// Without a logger or columns, a sample closed course is drawn as a preview.
        /// </summary>
        public MapImage(float width, float height, HorizontalAlignment align, VerticalAlignment vAlign,
                        Pen evenPen, Pen oddPen, DataProfile logger, int xColumnIndex, int yColumnIndex)
        {
            this.logger = logger;
            this.xColumnIndex = xColumnIndex;
            this.yColumnIndex = yColumnIndex;

            double[] xs, ys;
            // Both column indexes must be set; a logger with a negative column gets the sample
            // loop instead.
            if (logger != null && xColumnIndex >= 0 && yColumnIndex >= 0)
            {
                xs = new double[logger.RowCount];
                ys = new double[logger.RowCount];
                for (int row = 0; row < logger.RowCount; row++)
                {
                    xs[row] = logger.GetDataValueAtRowIndex(row, xColumnIndex);
                    ys[row] = logger.GetDataValueAtRowIndex(row, yColumnIndex);
                }
            }
            else
            {
                // A rounded course with one tight bend.
                xs = new double[SAMPLE_POINT_COUNT + 1];
                ys = new double[SAMPLE_POINT_COUNT + 1];
                for (int i = 0; i <= SAMPLE_POINT_COUNT; i++)
                {
                    // t runs from 0 at i = 0 to 2π at i = SAMPLE_POINT_COUNT, so both ends give
                    // the same point.
                    double t = 2 * Math.PI * i / SAMPLE_POINT_COUNT;
                    xs[i] = 1.6 * Math.Cos(t) + 0.3 * Math.Cos(2 * t);
                    ys[i] = Math.Sin(t) - 0.3 * Math.Sin(3 * t);
                }
            }

            // The extents start inverted so the first valid point sets all four.
            double maxX = double.MinValue, maxY = double.MinValue;
            minX = double.MaxValue;
            minY = double.MaxValue;
            for (int i = 0; i < xs.Length; i++)
            {
                // Rows without a position (NaN) are left out of the extent and the track.
                if (double.IsNaN(xs[i]) || double.IsNaN(ys[i]))
                    continue;
                minX = Math.Min(minX, xs[i]);
                maxX = Math.Max(maxX, xs[i]);
                minY = Math.Min(minY, ys[i]);
                maxY = Math.Max(maxY, ys[i]);
            }
            // The extent stays inverted only when no point was valid, e.g. zero rows or all NaN,
            // and a unit square is used so the scale stays finite.
            if (minX > maxX)
            {
                minX = minY = 0;
                maxX = maxY = 1;
            }
            // The floor avoids dividing by zero when every point has the same X or Y, such as a
            // single valid row.
            double spanX = Math.Max(maxX - minX, 0.000001);
            double spanY = Math.Max(maxY - minY, 0.000001);

            // The margin keeps the widest pen inside the bitmap.
            double margin = Math.Max(evenPen.Width, oddPen.Width) / 2 + 1;
            // Both axes get the smaller fit, which keeps the aspect. Example: width 200, height
            // 100 and 3-pixel pens (margin 2.5), with spanX 4 and spanY 1, give min(195 / 4, 95 /
            // 1) = 48.75. The outer floor keeps the scale positive when the bitmap is narrower
            // than twice the margin.
            scale = Math.Max(0.000001, Math.Min((width - 2 * margin) / spanX, (height - 2 * margin) / spanY));
            double usedWidth = spanX * scale;
            double usedHeight = spanY * scale;
            // The spare room goes to one side or is split; in the example usedWidth is 195, so
            // Center gives offsetX = (200 − 195) / 2 = 2.5.
            offsetX = (align == HorizontalAlignment.Left) ? margin
                    : (align == HorizontalAlignment.Right) ? width - margin - usedWidth
                    : (width - usedWidth) / 2;
            // Y grows upward until the flip, so Bottom takes the small offset and Top the large
            // one; Center in the example gives (100 − 48.75) / 2 = 25.625.
            offsetY = (vAlign == VerticalAlignment.Bottom) ? margin
                    : (vAlign == VerticalAlignment.Top) ? height - margin - usedHeight
                    : (height - usedHeight) / 2;

            // Fractional sizes round up, e.g. a width of 200.4 gives 201 pixels.
            mapBitmap = new Bitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height), PixelFormat.Format32bppPArgb);
            mapBitmap.SetResolution(96, 96);
            using (Graphics graphics = Graphics.FromImage(mapBitmap))
            {
                ImageManager.SetGraphicsOptions(graphics);
                for (int i = 1; i < xs.Length; i++)
                {
                    // The sum is NaN if any of the four values is, so a segment touching a row
                    // without a position is skipped and leaves a gap.
                    if (double.IsNaN(xs[i - 1] + ys[i - 1] + xs[i] + ys[i]))
                        continue;
                    PointF start = Translate(xs[i - 1], ys[i - 1]);
                    PointF end = Translate(xs[i], ys[i]);
                    // The segment ending at point i uses evenPen when i is odd, so the first
                    // segment gets evenPen; Y is flipped here against the bitmap height.
                    graphics.DrawLine((i % 2 == 1) ? evenPen : oddPen, start.X, mapBitmap.Height - start.Y, end.X, mapBitmap.Height - end.Y);
                }
            }
        }

        public void Dispose()
        {
            // Nulling the field makes a second Dispose do nothing, and MapBitmap returns null
            // afterwards.
            if (mapBitmap != null)
            {
                mapBitmap.Dispose();
                mapBitmap = null;
            }
        }

        private PointF Translate(double worldX, double worldY)
        {
            // Y is not flipped here. Example: scale 48.75, minX −2, offsetX 2.5: worldX 0 becomes
            // (0 + 2) × 48.75 + 2.5 = 100.
            return new PointF((float)((worldX - minX) * scale + offsetX), (float)((worldY - minY) * scale + offsetY));
        }

        /// <summary>
        /// Another data file is read through its own GPS columns.
        /// </summary>
        public PointF GetPosXY(DataProfile dataProfile, int row)
        {
            // The profile this map was drawn from uses the constructor's columns; any other
            // profile uses its own GPS columns, with the same scale and offsets.
            int xColumn = (dataProfile == logger) ? xColumnIndex : dataProfile.GpsXColumnIndex;
            int yColumn = (dataProfile == logger) ? yColumnIndex : dataProfile.GpsYColumnIndex;
            return Translate(dataProfile.GetDataValueAtRowIndex(row, xColumn), dataProfile.GetDataValueAtRowIndex(row, yColumn));
        }

        public PointF GetCurrentPosXY(DataProfile dataProfile)
        {
            return GetPosXY(dataProfile, dataProfile.CurrentRow);
        }

        public PointF TranslateWorldToPixelCoords(DataProfile dataProfile, double worldX, double worldY)
        {
            // The point goes through this map's scale and offsets whichever profile is passed.
            return Translate(worldX, worldY);
        }

        public double WorldToPixelDistance(double worldDistance)
        {
            // Only the scale applies, since a distance has no origin; e.g. 10 world units at scale
            // 48.75 are 487.5 pixels.
            return worldDistance * scale;
        }

        public Bitmap MapBitmap
        {
            get { return mapBitmap; }
        }
    }
}
