// Stand-in for the ChartDirector charting library: only the members that Diskinfo calls. It checks
// no licence code and draws a plain pie chart with System.Drawing.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ChartDirector
{
    public class Chart
    {
        public const int PNG = 0;

        public static string setLicenseCode(string code)
        {
            return "ChartDirector stand-in: no licence code is checked";
        }
    }

    public class PieChart : Chart
    {
        int width;
        int height;
        int backgroundColor = 0xffffff;
        int edgeColor = 0xffffff;
        int centerX;
        int centerY;
        int radius;
        double[] data = new double[0];
        string[] labels = new string[0];
        int[] colors = new int[0];
        string labelFont = "Arial";
        double labelSize = 8;
        int labelColor = 0;

        public PieChart(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public void setBackground(int color, int edgeColor)
        {
            backgroundColor = color;
            this.edgeColor = edgeColor;
        }

        public void setPieSize(int x, int y, int r)
        {
            centerX = x;
            centerY = y;
            radius = r;
        }

        public void setData(double[] data, string[] labels)
        {
            this.data = data;
            this.labels = labels;
        }

        /// <summary>
        /// The stand-in has no palette: the colors are the slices' own, in data order.
        /// </summary>
        public void setColors(int paletteEntry, int[] colors)
        {
            this.colors = colors;
        }

        public void setLabelStyle(string font, double size, int color)
        {
            labelFont = font;
            labelSize = size;
            labelColor = color;
        }

        /// <summary>
        /// Draws the slices clockwise from the top, each angle in proportion to its value, with its
        /// label half way out along its middle, and answers the PNG bytes.
        /// </summary>
        public byte[] makeChart2(int format)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Font font = new Font(labelFont, (float)labelSize))
            using (Brush textBrush = new SolidBrush(ToColor(labelColor)))
            using (Pen edge = new Pen(ToColor(edgeColor)))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.Clear(ToColor(backgroundColor));
                g.DrawRectangle(edge, 0, 0, width - 1, height - 1);

                double total = 0;
                foreach (double value in data)
                    total += value;

                Rectangle pie = new Rectangle(centerX - radius, centerY - radius, 2 * radius, 2 * radius);
                float start = -90;
                for (int i = 0; i < data.Length && total > 0; i++)
                {
                    float sweep = (float)(data[i] / total * 360);
                    using (Brush slice = new SolidBrush(ToColor(i < colors.Length ? colors[i] : 0x808080)))
                        g.FillPie(slice, pie, start, sweep);
                    if (i < labels.Length && sweep > 0)
                    {
                        double middle = (start + sweep / 2) * System.Math.PI / 180;
                        SizeF size = g.MeasureString(labels[i], font);
                        float x = (float)(centerX + radius / 2.0 * System.Math.Cos(middle)) - size.Width / 2;
                        float y = (float)(centerY + radius / 2.0 * System.Math.Sin(middle)) - size.Height / 2;
                        g.DrawString(labels[i], font, textBrush, x, y);
                    }
                    start += sweep;
                }

                using (MemoryStream stream = new MemoryStream())
                {
                    // The format argument is ignored and PNG is always encoded, whereas
                    // ChartDirector's makeChart2 encodes in the format it is given.
                    bitmap.Save(stream, ImageFormat.Png);
                    return stream.ToArray();
                }
            }
        }

        static Color ToColor(int rgb)
        {
            // The top byte is dropped, so every color here is opaque, unlike ChartDirector, where
            // that byte sets transparency.
            return Color.FromArgb(255, (rgb >> 16) & 0xff, (rgb >> 8) & 0xff, rgb & 0xff);
        }
    }
}
