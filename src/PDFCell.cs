/*
 * Lays out and draws one rectangular text cell on a PdfSharp XGraphics surface, with its own
 * margin, padding, border thickness and border colour for each side. Every constructor sets the
 * fields and then calls GetCellRects. That method measures the text and builds three nested
 * rectangles: the outer cell including margins, the background box inside the margins, and the
 * text box inside the padding. The public DrawCell paints the background, then any border with a
 * positive thickness, then the text. It returns the outer rectangle so a caller can place the next
 * cell. Only the constructors and the private DrawCell recompute the rectangles, so text, font or
 * size changes made after construction do not resize what the public DrawCell draws.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
namespace DordeVan
{
    class PDFCell
    {
        /// <summary>
        /// Side indexes used with the padding, margin, borderSize and borderColors arrays: left is
        /// 0, right 1, top 2 and bottom 3. Every such array therefore needs at least four entries
        /// in that order.
        /// </summary>
        public enum p { left, right, top, bottom } //padding directions 
        readonly XBrush BlackBrush = XBrushes.Black;
        public XGraphics? gfx;
        public XFont? font;
        public XBrush textForground, cellBackground;
        public XColor[] borderColors;
        /// <summary>
        /// Constructors that receive these arrays store the caller's array object itself, not a
        /// copy. An array passed to several cells is shared by all of them, including the border
        /// capping that DrawLine writes back into borderSize.
        /// </summary>
        public double[] padding = new double[4], margin = new double[4], borderSize = new double[4];
        public string? text;
        /// <summary>
        /// x and y are the outer top-left corner, margins included. A cellWidth of -1, or any value
        /// not above zero, makes GetCellRects size the cell to the measured text instead of using a
        /// fixed width.
        /// </summary>
        private double x, y, cellWidth;
        /// <summary>
        /// cellRect is the outer box including margins. paddingRect is the background and border
        /// box inside the margins. textRect is the area inside the padding that the text is laid
        /// into.
        /// </summary>
        private XRect cellRect, paddingRect, textRect;
        public XParagraphAlignment alignment;

        /// <summary>
        /// Default cell: regular Calibri 12, black text on white, no spacing or borders, auto width
        /// at the origin, holding a single space.
        /// </summary>
        public PDFCell(XGraphics gfx)
        {
            this.gfx = gfx;
            font = new XFont("Calibri", 12, XFontStyleEx.Regular);
            textForground = XBrushes.Black;
            cellBackground = XBrushes.White;
            borderColors = new XColor[] { XColors.Black, XColors.Black, XColors.Black, XColors.Black };
            padding = new double[4];
            margin = new double[4];
            borderSize = new double[4];
            text = " ";
            x = y = 0;
            cellWidth = -1;
            cellRect = new XRect(0, 0, 0, 0);
            paddingRect = new XRect(0, 0, 0, 0);
            alignment = XParagraphAlignment.Center;
            GetCellRects();
        }
        /// <summary>
        /// Starts at the origin with auto width. The text is kept as given, without the trimming
        /// done by the constructors that take a width.
        /// </summary>
        public PDFCell(double[] padding, double[] margin, string text, XFont font, XGraphics gfx)
        {
            x = y = 0;
            cellWidth = -1;
            cellRect = new XRect(0, 0, 0, 0);
            paddingRect = new XRect(0, 0, 0, 0);
            borderSize = new double[4];
            textForground = XBrushes.Black;
            cellBackground = XBrushes.White;
            borderColors = new XColor[] { XColors.Black, XColors.Black, XColors.Black, XColors.Black };
            alignment = XParagraphAlignment.Center;
            this.padding = padding;
            this.margin = margin;
            this.font = font;
            this.gfx = gfx;
            this.text = text;
            GetCellRects();
        }
        /// <summary>
        /// Places the cell at x,y with auto width; the text is not trimmed.
        /// </summary>
        public PDFCell(double x, double y, double[] padding, double[] margin, string text, XFont font, XGraphics gfx)
        {
            cellWidth = -1;
            this.x = x;
            this.y = y;
            cellRect = new XRect(0, 0, 0, 0);
            paddingRect = new XRect(0, 0, 0, 0);
            this.padding = padding;
            this.margin = margin;
            borderSize = new double[4];
            textForground = XBrushes.Black;
            cellBackground = XBrushes.White;
            borderColors = new XColor[] { XColors.Black, XColors.Black, XColors.Black, XColors.Black };
            this.text = text;
            this.font = font;
            this.gfx = gfx;
            alignment = XParagraphAlignment.Center;
            GetCellRects();
        }
        /// <summary>
        /// A positive width fixes the outer width, margins included. The text is trimmed, and
        /// whitespace-only text ends up as a single space through GetCellRects.
        /// </summary>
        public PDFCell(double x, double y, double width, double[] padding, double[] margin, string text, XFont font, XParagraphAlignment alignment, XGraphics gfx)
        {
            cellWidth = width;
            this.x = x;
            this.y = y;
            cellRect = new XRect(0, 0, 0, 0);
            paddingRect = new XRect(0, 0, 0, 0);
            borderSize = new double[4];
            this.padding = padding;
            this.margin = margin;
            textForground = XBrushes.Black;
            cellBackground = XBrushes.White;
            borderColors = new XColor[] { XColors.Black, XColors.Black, XColors.Black, XColors.Black };
            this.font = font;
            this.gfx = gfx;
            this.alignment = alignment;
            this.text = text.Trim();
            GetCellRects();
        }
        /// <summary>
        /// foreColor can only default to null, because a reference-type default parameter must be a
        /// constant, so null is replaced with black here.
        /// </summary>
        public PDFCell(double x, double y, double width, double[] padding, double[] margin, double[] borderSize, string text, XFont font, XParagraphAlignment alignment, XGraphics gfx, XBrush foreColor=null)
        {
            cellWidth = width;
            this.x = x;
            this.y = y;
            cellRect = new XRect(0, 0, 0, 0);
            paddingRect = new XRect(0, 0, 0, 0);
            this.borderSize = borderSize;
            this.padding = padding;
            this.margin = margin;
            if (foreColor == null)
                foreColor=XBrushes.Black;
            this.textForground = foreColor;
            cellBackground = XBrushes.White;
            borderColors = new XColor[] { XColors.Black, XColors.Black, XColors.Black, XColors.Black };
            this.font = font;
            this.gfx = gfx;
            this.alignment = alignment;
            this.text = text.Trim();
            GetCellRects();
        }
        /// <summary>
        /// Same as the borderSize constructor above, but with a chosen background brush and black
        /// text.
        /// </summary>
        public PDFCell(double x, double y, double width, double[] padding, double[] margin, double[] borderSize, XBrush cellBackground, string text, XFont font, XParagraphAlignment alignment, XGraphics gfx)
        {
            cellWidth = width;
            this.x = x;
            this.y = y;
            cellRect = new XRect(0, 0, 0, 0);
            paddingRect = new XRect(0, 0, 0, 0);
            this.borderSize = borderSize;
            this.padding = padding;
            this.margin = margin;
            textForground = XBrushes.Black;
            this.cellBackground = cellBackground;
            borderColors = new XColor[] { XColors.Black, XColors.Black, XColors.Black, XColors.Black };
            this.font = font;
            this.gfx = gfx;
            this.alignment = alignment;
            this.text = text.Trim();
            GetCellRects();
        }

        /// <summary>
        /// Adds one border colour per side, indexed by p like borderSize.
        /// </summary>
        public PDFCell(double x, double y, double width, double[] padding, double[] margin, double[] borderSize, XColor[] borderColors, XBrush cellBackground, string text, XFont font, XParagraphAlignment alignment, XGraphics gfx)
        {
            cellWidth = width;
            this.x = x;
            this.y = y;
            cellRect = new XRect(0, 0, 0, 0);
            paddingRect = new XRect(0, 0, 0, 0);
            this.borderSize = borderSize;
            this.padding = padding;
            this.margin = margin;
            textForground = XBrushes.Black;
            this.cellBackground = cellBackground;
            this.borderColors = borderColors;
            this.font = font;
            this.gfx = gfx;
            this.alignment = alignment;
            this.text = text.Trim();
            GetCellRects();
        }
        public PDFCell(double x, double y, double width, double[] padding, double[] margin, double[] borderSize, XColor[] borderColors, XBrush textForground, XBrush cellBackground, string text, XFont font, XParagraphAlignment alignment, XGraphics gfx)
        {
            cellWidth = width;
            this.x = x;
            this.y = y;
            cellRect = new XRect(0, 0, 0, 0);
            paddingRect = new XRect(0, 0, 0, 0);
            this.borderSize = borderSize;
            this.padding = padding;
            this.margin = margin;
            this.textForground = textForground;
            this.cellBackground = cellBackground;
            this.borderColors = borderColors;
            this.font = font;
            this.gfx = gfx;
            this.alignment = alignment;
            this.text = text.Trim();
            GetCellRects();
        }
        /// <summary>
        /// Margins are zero and padding is used as given.
        /// </summary>
        public PDFCell(double x, double y, double width, double[] padding, string text, XFont font, XParagraphAlignment alignment, XGraphics gfx)
        {
            this.cellWidth = width;
            cellRect = new XRect(0, 0, 0, 0);
            paddingRect = new XRect(0, 0, 0, 0);
            margin = new double[4];
            borderSize = new double[4];
            textForground = XBrushes.Black;
            cellBackground = XBrushes.White;
            borderColors = new XColor[] { XColors.Black, XColors.Black, XColors.Black, XColors.Black };
            this.x = x;
            this.y = y;
            this.padding = padding;
            this.font = font;
            this.gfx = gfx;
            this.alignment = alignment;
            this.text = text.Trim();
            GetCellRects();
        }
        /// <summary>
        /// Padding and margin are both zero, so with a fixed width the text box, background box and
        /// outer cell are the same rectangle.
        /// </summary>
        public PDFCell(double x, double y, double width, string text, XFont font, XParagraphAlignment alignment, XGraphics gfx)
        {
            this.cellWidth = width;
            this.x = x;
            this.y = y;
            padding = new double[4];
            margin = new double[4];
            cellRect = new XRect(0, 0, 0, 0);
            paddingRect = new XRect(0, 0, 0, 0);
            borderSize = new double[4];
            textForground = XBrushes.Black;
            cellBackground = XBrushes.White;
            borderColors = new XColor[] { XColors.Black, XColors.Black, XColors.Black, XColors.Black };
            this.font = font;
            this.gfx = gfx;
            this.alignment = alignment;
            this.text = text.Trim();
            GetCellRects();

        }
        /// <summary>
        /// Moves the cell only for a strictly positive X or Y, so passing 0 keeps the current
        /// coordinate on that axis. It then recomputes the rectangles, fills the background and
        /// lays the text into paddingRect, drawing no borders.
        /// </summary>
        private XRect DrawCell(double X, double Y, out string errorStr)
        {
            if (Y > 0)
                y = Y;
            if (X > 0)
                x = X;
            GetCellRects();
            errorStr = "";
            XTextFormatter tf = new XTextFormatter(gfx);
            gfx.DrawRectangle(cellBackground, paddingRect);
            tf.Alignment = alignment;
            tf.DrawString(text, font, textForground, paddingRect, XStringFormats.TopLeft);
            return (cellRect); 
        }
        /// <summary>
        /// Caps a border at half of the box dimension it runs across and stores the capped value
        /// back into borderSize, so the cap also applies to later draws. For example, with a
        /// background box 20 high, a top border of 15 becomes 10.
        /// </summary>
        private void DrawLine(XPoint p1, XPoint p2, int w, double max)
        {
            if(borderSize[w] > max / 2)
                borderSize[w] = max / 2;
            gfx.DrawLine(new XPen(borderColors[w],borderSize[w]),p1,p2);
        }
        /// <summary>
        /// Picks the paddingRect edge for side w and the dimension used to cap its thickness: the
        /// height for top and bottom, the width for left and right.
        /// </summary>
        private void DrawBorder( int w)
        {
            XPoint p1, p2;
            double maxSize;
            switch (w)
            {
                case (int)p.top:
                    p1 = new XPoint(paddingRect.X, paddingRect.Y);
                    p2 = new XPoint(paddingRect.X + paddingRect.Width, paddingRect.Y);
                    maxSize = paddingRect.Height;
                    break;
                case (int)p.bottom:
                    p1 = new XPoint(paddingRect.X, paddingRect.Y + paddingRect.Height);
                    p2 = new XPoint(paddingRect.X + paddingRect.Width, paddingRect.Y + paddingRect.Height);
                    maxSize = paddingRect.Height;
                    break;
                case (int)p.left:
                    p1 = new XPoint(paddingRect.X, paddingRect.Y);
                    p2 = new XPoint(paddingRect.X, paddingRect.Y + paddingRect.Height);
                    maxSize = paddingRect.Width;
                    break;
                // Any index other than top, bottom or left is drawn as the right edge.
                default:
                    p1 = new XPoint(paddingRect.X + paddingRect.Width, paddingRect.Y);
                    p2 = new XPoint(paddingRect.X + paddingRect.Width, paddingRect.Y + paddingRect.Height);
                    maxSize = paddingRect.Width;
                    break;
            }
            DrawLine(p1, p2,w, maxSize);
        }
        /// <summary>
        /// Draws with the rectangles from the last layout. The background is filled first so
        /// borders and text are painted over it. errorStr is always set to empty.
        /// </summary>
        public XRect DrawCell(out string errorStr)
        {
            errorStr = "";
            XTextFormatter tf = new XTextFormatter(gfx);
            gfx.DrawRectangle(cellBackground, paddingRect);
            // Only sides with a positive thickness get a line; zero leaves that side open.
            for(int i = 0; i < borderSize.Length; i++)
            {
                if(borderSize[i] > 0)
                    DrawBorder(i);
            }
            tf.Alignment = alignment;
            // Horizontal placement comes from tf.Alignment, while the text starts at the top of
            // textRect.
            tf.DrawString(text, font, textForground, textRect, XStringFormats.TopLeft);
            return (cellRect);
        }
        /// <summary>
        /// Returns the outer rectangle from the last layout without drawing anything, so a caller
        /// can measure a cell before painting it.
        /// </summary>
        public XRect GetCellRect()
        {
            return cellRect;
        }
        /// <summary>
        /// Without a graphics surface nothing can be measured, so cellRect and paddingRect are
        /// zeroed and textRect keeps whatever it held before.
        /// </summary>
        private void GetCellRects()
        {
            if(gfx == null)
            {
                cellRect = new XRect(0, 0, 0, 0);
                paddingRect = new XRect(0, 0, 0, 0);
                return;
            }
            // An empty string is replaced by a space, so MeasureString returns a real line height
            // and the cell does not collapse to zero height.
            if(text.Length == 0) text = " ";
            XSize size = gfx.MeasureString(text, font);
            // Fixed width: the outer width is cellWidth and the inner widths are subtracted from
            // it. For example, a width of 100 with margins of 2 and padding of 3 on every side and
            // a measured height of 14 gives a textRect 90 wide, a paddingRect 96 by 20 and a
            // cellRect 100 by 24.
            if (cellWidth > 0)
            {
                size.Width = cellWidth;
                textRect = new XRect(x + margin[(int)p.left] + padding[(int)p.left], y + margin[(int)p.top] + padding[(int)p.top], cellWidth - padding[(int)p.left] - padding[(int)p.right] - margin[(int)p.left] - margin[(int)p.right], size.Height);
                paddingRect = new XRect(x + margin[(int)p.left], y + margin[(int)p.top], cellWidth - margin[(int)p.left] - margin[(int)p.right], size.Height + padding[(int)p.top] + padding[(int)p.bottom]);
                cellRect = new XRect(x, y, cellWidth, paddingRect.Height + margin[(int)p.top] + margin[(int)p.bottom]);
            }
            else
            {
                // Auto width: the sizes grow outward from the measured text, adding padding and
                // then margins, the reverse of the fixed-width case.
                textRect = new XRect(x + margin[(int)p.left] + padding[(int)p.left], y + margin[(int)p.top] + padding[(int)p.top], size.Width, size.Height);
                paddingRect = new XRect(x + margin[(int)p.left], y + margin[(int)p.top], size.Width + padding[(int)p.left] + padding[(int)p.right], size.Height + padding[(int)p.top] + padding[(int)p.bottom]);
                cellRect = new XRect(x, y, paddingRect.Width + margin[(int)p.left] + margin[(int)p.right], paddingRect.Height + margin[(int)p.top] + margin[(int)p.bottom]);
            }
        }
    }
}
