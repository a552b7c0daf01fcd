/*
 * Builds report pages with PdfSharp, plus a CSV file of the same cell text for each report.
 * CreatePdf picks a report from td.Idata[3]. Each Get...Pdf method adds a page and keeps its
 * XGraphics and size in gfx, pw and ph. It stacks logo, company and customer blocks, a title and
 * tables by passing a running y between helpers, and ends with AddTech, which draws the footer and
 * writes the gathered CSV rows. Tables are flat cell lists read row by row, with parallel per-cell
 * style arrays. The QA/QC report adds its linked test files to TotalPages and renders them through
 * CreatePdf, which raises PageNo and disposes gfx.
 */
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;

namespace DordeVan
{
    /// <summary>
    /// One instance carries page state between calls. gfx, pw and ph are replaced whenever a report
    /// adds a page, while PageNo and TotalPages persist across the reports drawn into one document
    /// for the footer's page count.
    /// </summary>
    internal class PDF
    {
        /// <summary>
        /// Graphics context of the current page. Each Get...Pdf assigns it from the new page, and
        /// the drawing helpers return early, with 0 or nothing, while it is null.
        /// </summary>
        XGraphics gfx = null;

        /// <summary>
        /// Width and height of the current page, used to center titles and tables and to place the
        /// footer a fixed distance above the bottom edge.
        /// </summary>
        XUnit pw = 0, ph = 0;

        /// <summary>
        /// PageNo starts at 1 and rises after each report. TotalPages comes from the constructor
        /// and GetQAQCPdf adds to it. AddTech prints both as "Page n of m".
        /// </summary>
        int PageNo = 1, TotalPages =1;
        Utils u = new Utils();
        bool DEMO;
        /// <summary>
        /// totalPages is the page count printed in every footer, until GetQAQCPdf adds the pages of
        /// its linked tests.
        /// </summary>
        public PDF(int totalPages, bool IsDemo)
        {
            DEMO = IsDemo;
            TotalPages = totalPages;
        }
        /// <summary>
        /// Gradation report: header blocks, a title, a summary table of project and mass values,
        /// then the sieve table, followed by the footer and CSV save.
        /// </summary>
        public void GetT27Pdf(PdfDocument document, TestData td)
        {
            // The CSV starts with the title row. The customer lines and each drawn table append
            // rows, and AddTech writes the whole list at the end.
            List<string> CSV= new() { DordeVan.Properties.Settings1.Default.AashtoT27D };
            PdfPage page = document.AddPage();
            pw = page.Width;
            ph = page.Height;
            gfx = XGraphics.FromPdfPage(page);
            XFont font = new("Calibri", 10);
            // The logo, company block and customer block all start 1.5 cm from the top. y keeps
            // the lowest of their bottoms, so the title clears the tallest one.
            double y = DrawLogoCenterPage200w100h();
            double y1 = DrawCoInfo(td.Sdata[0], font);
            if (y1 > y)
                y = y1;

            y1 = DrawCuInfo(ref CSV,td.customer.Sdata[0], font, page.Width.Point);
            if (y1 > y)
                y = y1;


            y += 8;
            // Each helper returns the y just below what it drew; the added constants are the
            // vertical gaps between sections.
            y = DrawStringCentered(DordeVan.Properties.Settings1.Default.AashtoT27D, y, 16, XFontStyleEx.Bold) + 5;
            y = DrawT27ProjInfo(ref CSV,td, font,y ) + 8;
            y = DrawT27ProjData(ref CSV, td, new XFont("Calibri",10),y);
            // AddTech must come last because it writes the CSV, so rows added after it would not
            // reach the file. Sdata[11] is the path the CSV name is derived from, and Sdata[1] is
            // the technician name.
            AddTech(td.Sdata[11] , ref CSV,document, td.Sdata[1]);

        }

        /// <summary>
        /// Sieve table with two header rows and six columns: sieve, individual and cumulative mass,
        /// individual and cumulative percent retained, and percent passing. It has one row per
        /// selected sieve plus a short pan row.
        /// </summary>
        private double DrawT27ProjData(ref List<string> csv, TestData td, XFont font,double y)
        {
            // A nonzero Idata[4] means the stored values are running totals, so individual values
            // come from subtracting the previous sieve's value. Zero means the stored values are
            // individual and the running totals are summed here.
            bool IsCummulative = td.Idata[4] == 0 ? false : true;
            List<string> l = new List<string>();
            l.Add("Sieve");
            l.Add("Individual");
            l.Add("Cumulative");
            l.Add("Individual");
            l.Add("Cumulative");
            l.Add("Percent");
            // Counted after the first header row, so numColumns is 6 and the second header row
            // fills the next six cells.
            int numColumns = l.Count();
            l.Add("Size");
            l.Add("Mass Retained");
            l.Add("Mass Retained");
            l.Add("% Retained");
            l.Add("% Retained");
            l.Add("Passing");
            // Idata[7] is a bit mask over the sieves of u.Svmm, where a set bit i includes sieve
            // i. A mask of 5 (bits 0 and 2) lists sieves 0 and 2 only.
            uint u2 = (uint)td.Idata[7];
            decimal y1, deltaM, mass, ds, totalMass = 0, lastFracM = 0, cumFrac;
            decimal tPa = 100;



            decimal lastMass = 0, cumulativeFracPa, frac, tPe = 0;
            for (int i = 0; i < u.Svmm.Length; i++)
            {
                if (((u2 >> i) & 1) != 0)
                {
                    // The mass for sieve i comes from u.GetSumSieves over Fdata with index i + 4,
                    // and its percent from u.CalPerRetT27.
                    y1 = u.GetSumSieves(td.Fdata, i + 4);
                    totalMass += y1;
                    frac = u.CalPerRetT27(y1, td);
                    tPe += frac;
                    // Cumulative input: stored 100 g at 5% then 300 g at 15% gives a second row of
                    // 200 g and 10% individual, and 300 g and 15% cumulative.
                    if (IsCummulative)
                    {
                        cumFrac = frac;
                        deltaM = frac - lastFracM;
                        mass = y1 - lastMass;
                        ds = y1;
                        lastFracM = cumFrac;

                    }
                    else
                    {
                        cumFrac = frac + lastFracM;
                        deltaM = frac;
                        mass = y1;        
                        ds = totalMass;
                        lastFracM = cumFrac;
                    }  

                    lastMass = y1;
                    // Passing is tPa minus this percent. In cumulative mode tPa stays 100, so 15%
                    // retained gives 85. In individual mode tPa carries the last passing value, so
                    // 5% then 10% give 95 then 85.
                    cumulativeFracPa =tPa - frac;
                    tPa = IsCummulative ? 100 : cumulativeFracPa;

                    decimal lastFracPa = cumulativeFracPa + (decimal)td.Fdata[92+i];

                    // Six cells per sieve, in header order; u.GetSieveStr supplies the sieve
                    // label.
                    l.Add(u.GetSieveStr(i));
                    l.Add(u.Rf(mass, 1)+" g");
                    l.Add(u.Rf(ds, 1) + " g");
                    l.Add(u.Rf(deltaM, 1) + "%");
                    l.Add(u.Rf(cumFrac, 1) + "%");
                    l.Add(u.Rf(cumulativeFracPa, 1));
                }
            }
            // Fdata[91] holds the pan mass, and the pan row follows the same mode rule against the
            // last selected sieve's value.
            y1 = (decimal)td.Fdata[91]; //PanMass
            totalMass += y1;
            if (IsCummulative)
            {
                mass = y1 - lastMass;
                ds = y1;
            }
            else
            {
                ds = totalMass;
                mass = y1;
            }
            frac = u.CalPerRetT27(y1,td);
            tPe += frac;
            cumulativeFracPa = tPa - frac;
            decimal finalPassing = cumulativeFracPa + (decimal)td.Fdata[121]; //PanCF

  
            // The pan row holds only the label and the two masses; DrawTable ends the last row
            // when the list runs out.
            l.Add("Pan");
            l.Add(u.Rf(mass, 1) + " g");
            l.Add(u.Rf(ds, 1) + " g");
           


            // Style arrays run parallel to l, one entry per cell. getColumnWidths adds entries 0
            // and 1 of padding and margin to a cell's width, and entries 2 and 3 to its height.
            XParagraphAlignment[] parAlign = new XParagraphAlignment[l.Count];
            double[][] border = new double[l.Count][];
            double[][] _margin = new double[l.Count][];
            double[][] padding = new double[l.Count][];
            float pad = 5;

            // Default for every cell: centered, with border entries 0 and 2 on. The loops below
            // turn on entry 1 for each row's last cell and entry 3 for the final cells.
            for (int i = 0; i < l.Count; i++)
            {
                parAlign[i] = XParagraphAlignment.Center;
                border[i] = new double[] { 1, 0, 1, 0 };
                padding[i] = new double[] { pad, pad, 1, 1 };
                _margin[i] = new double[] { 0, 0, 0, 0 };
            }
            // Starts at the last cell of the first row and steps one full row each time, so every
            // row-ending cell gets entry 1.
            for (int i = numColumns - 1; i < l.Count; i += numColumns)
                border[i] = new double[] { 1, 1, 1, 0 };

            // The last numColumns cells of the list get all four border entries.
            for (int i = l.Count - numColumns; i < l.Count; i++)
            {
                border[i] = new double[] {1, 1, 1, 1 };
            }
            // In the second header row, border entry 2 is off and padding entry 2 is zero. The
            // first header row also gets zero vertical padding, so the two header lines sit
            // together as one two-line heading.
            for (int i = numColumns; i < numColumns*2; i++)
            {
                border[i] = new double[] { 1, 0, 0, 0};
                padding[i] = new double[] { pad, pad, 0, 1};
                padding[i - numColumns] = new double[] { pad, pad, 0, 0};
            }
            // Restores entry 1 on the last cell of the second header row, which the loop above had
            // replaced.
            border[numColumns * 2 - 1] = new double[] { 1, 1, 0, 0 };

            // An x of -1 makes DrawTable center the table on the page; the right edge it reports
            // is not needed here.
            y = DrawTable(ref csv, l, numColumns, null, parAlign, font, -1, y, border, padding, _margin, null, out var tableX);

            return y;
        }

        /// <summary>
        /// Summary table for the gradation report. It holds the common project pairs, optional wash
        /// masses, initial dry mass, check sum, and an optional fineness modulus and constant.
        /// </summary>
        private double DrawT27ProjInfo(ref List<string> csv, TestData td, XFont font, double y)
        {
           // GetCommon yields label/value pairs; only the "Sample Number" label is renamed, and
           // its value stays.
           List<string> l = GetCommon(td);
            int ndx = l.IndexOf("Sample Number");
            if (ndx > -1)
                l[ndx] = "Sample ID";
            // Four columns hold two label/value pairs per row.
            int numColumns = 4;
            float massBeforeWash = td.Fdata[0];
            float massAfterWash = td.Fdata[2];
            // Wash rows appear only when Idata[8] is 1 and both masses are positive. The
            // washed-out share is (before − after) / before × 100, so 2000.0 g and 1900.0 g give
            // 5.0%.
            if (td.Idata[8] == 1 && massBeforeWash > 0 && massAfterWash > 0)
            {
                l.Add("Mass Before Wash");
                l.Add(u.Rf((decimal)massBeforeWash, 1) + " g");
                l.Add("Mass Washed out");
                l.Add(u.Rf((decimal)td.Fdata[3], 1) + " g");
                l.Add("Mass After Wash");
                l.Add(u.Rf((decimal)massAfterWash, 1) + " g");
                double washedOut = Math.Round((double)((massBeforeWash - massAfterWash) / massBeforeWash * 100f), 1, MidpointRounding.AwayFromZero);
                l.Add("% Mass Washed out");
                l.Add(washedOut.ToString("0.0") + "%");
            }
            l.Add("Initial Dry Mass Mi");
            l.Add(u.Rf((decimal)td.Fdata[1], 1) + " g");
            l.Add("Check Sum");
            // The total mass follows the input mode: Fdata[91] when Idata[4] is nonzero,
            // Fdata[122] otherwise.
            decimal checkSum = td.Idata[4] != 0 ? (decimal)td.Fdata[91] : (decimal)td.Fdata[122];
            // The check sum is the total's deviation from the initial dry mass Fdata[1]: 1998.0
            // against 2000.0 gives -0.10%. A total of zero or less, or a zero Fdata[1], shows
            // 0.00%.
            if (checkSum > 0 && td.Fdata[1] != 0)
            {
                checkSum -= (decimal)td.Fdata[1];
                checkSum /= (decimal)td.Fdata[1];
                checkSum *= 100;
                checkSum = decimal.Round(checkSum, 2, MidpointRounding.AwayFromZero);
            }
            else
            {
                checkSum = 0;
            }
            l.Add(u.Rf(checkSum, 2) + "%");
            // The fineness modulus and constant rows are left out when their values are zero.
            if (td.Fdata[125] != 0)
            {
                l.Add("Fineness Modulus");
                l.Add(u.Rf((decimal)td.Fdata[125], 2));
            }
            if (td.Fdata[129] != 0)
            {
                l.Add("Constant");
                l.Add(td.Fdata[129].ToString());
            }


            XParagraphAlignment[] parAlign = new XParagraphAlignment[l.Count];
            double[][] border = new double[l.Count][];
            double[][] _margin = new double[l.Count][];
            double[][] padding = new double[l.Count][];
            // l always has an even count because every addition is a label/value pair. Labels are
            // right-aligned and values left-aligned, and each value cell also gets border entry 1.
            for (int i = 0; i < l.Count; i+=2)
            {
                parAlign[i] = XParagraphAlignment.Right;
                parAlign[i + 1] = XParagraphAlignment.Left;
                border[i] = new double[] { 1, 0, 1, 0 };
                border[i + 1] = new double[] { 1, 1, 1, 0 };
                padding[i] = new double[] { 10, 10, 1, 1 };
                padding[i + 1] = new double[] {10, 10, 1, 1 };
                _margin[i] = new double[] { 0, 0, 0, 0 };
                _margin[i + 1] = new double[] { 0, 0, 0, 0 };
            }
            // The last four cells, the final two pairs, get every border entry.
            border[l.Count - 1] = new double[] { 1, 1, 1, 1 };
            border[l.Count - 2] = new double[] { 1, 1, 1, 1 };
            if (numColumns == 4)
            {
                border[l.Count - 3] = new double[] { 1, 1, 1, 1 };
                border[l.Count - 4] = new double[] { 1, 1, 1, 1 };
            }

            y = DrawTable(ref csv, l, numColumns, null, parAlign, font, -1, y, border, padding, _margin, null, out var tableX);

            return y;
        }



        /// <summary>
        /// Gradation report with correction factors: the same header sequence as GetT27Pdf, a T30
        /// summary table and an eight-column sieve table.
        /// </summary>
        public void GetT30Pdf(PdfDocument document, TestData td)
        {
            List<string> CSV = new() { DordeVan.Properties.Settings1.Default.AashtoT30D };
            PdfPage page = document.AddPage();
            pw = page.Width;
            ph = page.Height;
            gfx = XGraphics.FromPdfPage(page);
            XFont font = new("Calibri", 10);
            double y = DrawLogoCenterPage200w100h();
            double y1 = DrawCoInfo(td.Sdata[0], font);
            if (y1 > y)
                y = y1;

            y1 = DrawCuInfo(ref CSV, td.customer.Sdata[0], font, page.Width.Point);
            if (y1 > y)
                y = y1;


            // Slightly larger gaps around the title than in GetT27Pdf.
            y += 15;
            y = DrawStringCentered(DordeVan.Properties.Settings1.Default.AashtoT30D, y, 16, XFontStyleEx.Bold) + 10;
            y = DrawT30ProjInfo(ref CSV, td, font, y)+3;
            y = DrawT30ProjData(ref CSV, td, new XFont("Calibri",10), y);
            AddTech(td.Sdata[11], ref CSV, document, td.Sdata[1]);

        }

        /// <summary>
        /// Eight-column sieve table: the six gradation columns plus the per-sieve correction factor
        /// Fdata[92 + i] and the corrected passing. The percent retained is computed here from the
        /// dry mass Fdata[1].
        /// </summary>
        private double DrawT30ProjData(ref List<string> csv, TestData td, XFont font, double y)
        {
            // A nonzero Idata[4] means the stored masses are running totals, as in
            // DrawT27ProjData.
            bool IsCummulative = td.Idata[4]==0?false:true;
            List<string> l = new List<string>();
            l.Add("Sieve");
            l.Add("Individual");
            l.Add("Cumulative");
            l.Add("Individual");
            l.Add("Cumulative");
            l.Add("Percent");
            l.Add("Correction");
            l.Add("Corrected");
            // numColumns counts the first header row, giving 8.
            int numColumns = l.Count();
            l.Add("Size");
            l.Add("Mass Retained");
            l.Add("Mass Retained");
            l.Add("% Retained");
            l.Add("% Retained");
            l.Add("Passing");
            l.Add("Factor");
            l.Add("% Passing");
            uint u2 = (uint)td.Idata[7];
            decimal y1, deltaM, mass, ds, totalMass = 0, lastFracM = 0, cumFrac;
            decimal tPa = 100;

            decimal _tPe, _pc, lastMass = 0, cumulativeFracPa, tPe = 0;
            for (int i = 0; i < u.Svmm.Length; i++)
            {
                if (((u2 >> i) & 1) != 0)
                {
                    y1 = u.GetSumSieves(td.Fdata, i + 4);
                    // Percent retained is mass / Fdata[1] × 100, rounded to one decimal away from
                    // zero, so 250.0 g of 2000.0 g gives 12.5%. A zero Fdata[1] gives 0 rather
                    // than dividing.
                    _pc = td.Fdata[1] == 0 ? 0 : decimal.Round((decimal)y1 / (decimal)td.Fdata[1] * 100, 1, MidpointRounding.AwayFromZero);
                    tPe += _pc;
                    totalMass += y1;
                    // Same two input modes as DrawT27ProjData: subtract the previous sieve when
                    // values are cumulative, and sum them when they are individual.
                    if (IsCummulative)
                    {
                        cumFrac = _pc;
                        deltaM = _pc - lastFracM;
                        mass = y1 - lastMass;
                        ds = y1;
                        lastFracM = cumFrac;
                    }
                    else
                    {
                        cumFrac = _pc + lastFracM;
                        deltaM = _pc;
                        mass = y1;
                        ds = totalMass;
                        lastFracM = cumFrac;
                    }
                    lastMass = y1;
                    // Passing drops by this percent from tPa, which stays 100 in cumulative mode
                    // and carries the last passing value otherwise.
                    cumulativeFracPa = tPa - _pc;
                    tPa = IsCummulative ? 100 : cumulativeFracPa;

                    // Corrected passing adds the sieve's correction factor, so 87.5% passing and
                    // 0.3 in Fdata[92 + i] give 87.8%.
                    _tPe = cumulativeFracPa + (decimal)td.Fdata[92 + i];

                    l.Add(u.GetSieveStr(i));
                    l.Add(u.Rf(mass, 1) + " g");
                    l.Add(u.Rf(ds, 1) + " g");
                    l.Add(u.Rf(deltaM, 1) + "%");
                    l.Add(u.Rf(cumFrac, 1) + "%");
                    l.Add(u.Rf(cumulativeFracPa, 1) + "%");
                    l.Add(u.Rf((decimal)td.Fdata[92 + i],1)+ "%");
                    // The sieve at index 27 (i + 4 == 31) passes 1 to u.Rf for its corrected
                    // value, and every other sieve passes 0. DrawT30ProjInfo singles out the same
                    // sieve through bit 27.
                    int sigdig = (i + 4 == 31) ? 1 : 0;
                    l.Add(u.Rf(_tPe,sigdig) + "%");
                }
            }
            // Pan values come from Fdata[91] under the same mode rule, and the pan row shows only
            // its label and two masses.
            y1 = (decimal)td.Fdata[91]; //PanMass
            totalMass += y1;
            if (IsCummulative)
            {
                mass = y1 - lastMass;
                ds = y1;
            }
            else
            {
                ds = totalMass;
                mass = y1;
            }
            _pc = td.Fdata[1]==0?0:y1 / (decimal)td.Fdata[1] * 100;
            tPe += _pc;
            cumulativeFracPa = tPa - _pc;
            _tPe = cumulativeFracPa + (decimal)td.Fdata[121]; //PanCF


            l.Add("Pan");
            l.Add(u.Rf(mass, 1) + " g");
            l.Add(u.Rf(ds, 1) + " g");
            // Equals the header count set above.
            numColumns = 8;

            XParagraphAlignment[] parAlign = new XParagraphAlignment[l.Count];
            double[][] border = new double[l.Count][];
            double[][] _margin = new double[l.Count][];
            double[][] padding = new double[l.Count][];
            float pad = 5;

            for (int i = 0; i < l.Count; i++)
            {
                parAlign[i] = XParagraphAlignment.Center;
                border[i] = new double[] { 1, 0, 1, 0 };
                padding[i] = new double[] { pad, pad, 1, 1 };
                _margin[i] = new double[] { 0, 0, 0, 0 };
            }
            // Border and padding layout matches DrawT27ProjData: row-ending cells get entry 1, the
            // last numColumns cells get all entries, and the two header rows are joined.
            for (int i = numColumns-1; i < l.Count; i += numColumns)
                border[i] = new double[] { 1, 1, 1, 0 };

            for (int i = l.Count- numColumns; i < l.Count; i++)
            {
                border[i] = new double[] { 1, 1, 1, 1 };
            }
            for (int i = numColumns; i < numColumns*2; i++)
            {
                border[i] = new double[] { 1, 0, 0, 0 };
                padding[i] = new double[] { pad, pad, 0, 1 };
                padding[i - numColumns] = new double[] { pad, pad, 0, 0 };
            }
            border[numColumns * 2 - 1] = new double[] { 1, 1, 0, 0 };

            // Centered table; the 5 points added leave space below it.
            y = DrawTable(ref csv, l, numColumns, null, parAlign, font, -1, y, border, padding, _margin, null, out var tableX) + 5;

            return y;
        }

        /// <summary>
        /// Summary table for the T30 report. It holds the common pairs, masses from the T308 and
        /// T255 tests, mass verification, check sum, loss from sieve, constant, and optional
        /// mineral matter rows.
        /// </summary>
        private double DrawT30ProjInfo(ref List<string> csv, TestData td, XFont font, double y)
        {
            List<string> l = GetCommon(td);
            int ndx = l.IndexOf("Sample Number");
            if (ndx > -1)
                l[ndx] = "Sample ID";
            int numColumns = 4;
            // Fdata[0] is shown as the T308 final mass and Fdata[1] as the dry mass; both feed the
            // verification below.
            l.Add("Final Mass AASHTO T308");
            l.Add(u.Rf((decimal)td.Fdata[0], 1) + " g");
            l.Add("Dry Mass MT30");
            l.Add(u.Rf((decimal)td.Fdata[1], 1) + " g");
            l.Add("Mass Verification");
            // Mass verification compares the T308 final mass Fdata[0] with the dry mass Fdata[1]:
            // 2000.0 and 1996.0 give 0.20%. A zero Fdata[0] gives 0.
            decimal d = (decimal)td.Fdata[0] - (decimal)td.Fdata[1];
            d = td.Fdata[0] == 0 ? 0 : d / (decimal)td.Fdata[0];
            d *= 100;
            l.Add(u.Rf(d, 2) + "%");
            l.Add("Dry Mass AASHTO T255");
            l.Add(u.Rf((decimal)td.Fdata[3], 1) + " g");
            // The sieve total follows the input mode, as in DrawT27ProjInfo: Fdata[91] in
            // cumulative mode, Fdata[122] otherwise.
            decimal totalMass;
            if (td.Idata[4] != 0)
            {
                totalMass = (decimal)td.Fdata[91];
            }
            else
            {
                totalMass = (decimal)td.Fdata[122];
            }
            // The check sum is (Fdata[3] − total) / Fdata[1] × 100. A T255 mass of 2000.0 g, a
            // total of 1998.0 g and an Fdata[1] of 2000.0 give 0.10%. A zero Fdata[1] gives 0.
            d = (decimal)td.Fdata[3] - totalMass;
            d = td.Fdata[1] == 0 ? 0 : d / (decimal)td.Fdata[1];
            d *= 100;
            l.Add("Check Sum");
            l.Add(u.Rf(d, 2) + "%");
            l.Add("% Loss From Sieve");
            l.Add(td.Fdata[128].ToString("0.00") + "%");
            l.Add("Constant");
            l.Add(td.Fdata[129].ToString());
            // Bit 27 of the sieve mask Idata[7] adds the mineral matter mass and the mass passing
            // that sieve, labeled through u.GetSieveStr(27).
            if ((td.Idata[7] & (1 << 27)) != 0)
            {
                l.Add("Mineral Matter Mass");
                l.Add(td.Fdata[126].ToString("0.0#") + " g");
                l.Add("Mass Passing " + u.GetSieveStr(27));
                l.Add(td.Fdata[127].ToString("0.0") + " g");
            }


            XParagraphAlignment[] parAlign = new XParagraphAlignment[l.Count];
            double[][] border = new double[l.Count][];
            double[][] _margin = new double[l.Count][];
            double[][] padding = new double[l.Count][];
            // Same paired layout as DrawT27ProjInfo: labels right, values left, and the last four
            // cells closed with all border entries.
            for (int i = 0; i < l.Count; i+=2)
            {
                parAlign[i] = XParagraphAlignment.Right;
                parAlign[i + 1] = XParagraphAlignment.Left;
                border[i] = new double[] { 1, 0, 1, 0 };
                border[i + 1] = new double[] { 1, 1, 1, 0 };
                padding[i] = new double[] { 10, 10, 1, 1 };
                padding[i + 1] = new double[] {10, 10, 1, 1 };
                _margin[i] = new double[] { 0, 0, 0, 0 };
                _margin[i + 1] = new double[] { 0, 0, 0, 0 };
            }
            border[l.Count - 1] = new double[] { 1, 1, 1, 1 };
            border[l.Count - 2] = new double[] { 1, 1, 1, 1 };
            if (numColumns == 4)
            {
                border[l.Count - 3] = new double[] { 1, 1, 1, 1 };
                border[l.Count - 4] = new double[] { 1, 1, 1, 1 };
            }

            y = DrawTable(ref csv, l, numColumns, null, parAlign, font, -1, y, border, padding, _margin, null, out var tableX);

            return y;
        }

        /// <summary>
        /// Single-table density report: header blocks, title, data table, a temperature footnote,
        /// and the large Gmb value from Fdata[11].
        /// </summary>
        public void GetT166Pdf(PdfDocument document, TestData td)
        {

            // The settings title has " (Method A)" removed, both for the page heading and for the
            // CSV title row.
            string Method = DordeVan.Properties.Settings1.Default.AashtoT166D.Replace(" (Method A)", "");
            List<string> CSV = new() { Method };
            PdfPage page = document.AddPage();
            pw = page.Width;
            ph = page.Height;
            gfx = XGraphics.FromPdfPage(page);
            XFont font = new("Calibri", 12);
            double y = DrawLogoCenterPage200w100h();
            double y1 = DrawCoInfo(td.Sdata[0], font);
            if (y1 > y)
                y = y1;

            y1 = DrawCuInfo(ref CSV,td.customer.Sdata[0], font, page.Width.Point);
            if (y1 > y)
                y = y1;


            y += 20;
            y = DrawStringCentered(Method, y, 16, XFontStyleEx.Bold) + 10;
            y = DrawT166ProjInfo(ref CSV, td, font, y) + 5;
            y = DrawStringCentered("* Water temperature was maintained at 25 ± 1°C", y, 8, XFontStyleEx.Regular) + 20;
            // Fdata[11] is rounded to three decimals away from zero and always printed with three,
            // so 2.34567 gives "2.346" and 2.3 gives "2.300".
            string GMB = Math.Round(td.Fdata[11], 3, MidpointRounding.AwayFromZero).ToString("0.000");
            // Drawn below the footnote. The footer sits at a fixed distance from the page bottom,
            // so the returned y is dropped.
            DrawStringCentered("Gmb = " + GMB,  y, 26, XFontStyleEx.Bold);
            // Adds a two-cell CSV row; it must come before AddTech, which writes the file.
            CSV.Add("Gmb:," + GMB);
            AddTech(td.Sdata[11], ref CSV , document, td.Sdata[1]);
        }

        /// <summary>
        /// Two-column label/value table: common pairs, the three masses, density from u.SigDig(4,
        /// Fdata[12]), absorption, and the method text in Sdata[3].
        /// </summary>
        private double DrawT166ProjInfo(ref List<string> csv, TestData td, XFont font, double y)
        {
            List<string> l = GetCommon(td);
            int numColumns = 2;
            // This overload drops a pair whose value is blank. A blank Sdata[3] leaves out the
            // Test Method row, while the mass rows, whose values end in " grams", stay.
            AddListString("Mass of Dry Sample in Air", td.Fdata[0].ToString("0.0") + " grams", ref l);
            AddListString("Mass of SSD Sample in Air", td.Fdata[1].ToString("0.0") + " grams", ref l);
            AddListString("Mass of Sample in Water", td.Fdata[8].ToString("0.0") + " grams", ref l);
            AddListString("Density of Sample", u.SigDig(4,td.Fdata[12]) + " g/cm³", ref l);
            AddListString("Water absorption", td.Fdata[13].ToString("0.0") + "%", ref l);
            AddListString("Test Method", td.Sdata[3], ref l);

            XParagraphAlignment[] parAlign = new XParagraphAlignment[l.Count];
            double[][] border = new double[l.Count][];
            double[][] _margin = new double[l.Count][];
            double[][] padding = new double[l.Count][];

            // Labels right, values left; the last two cells, the final pair, get all border
            // entries.
            for (int i = 0; i < l.Count; i+=2)
            {
                parAlign[i] = XParagraphAlignment.Right;
                parAlign[i + 1] = XParagraphAlignment.Left;
                border[i] = new double[] { 1, 0, 1, 0 };
                border[i + 1] = new double[] { 1, 1, 1, 0 };
                padding[i] = new double[] { 10, 10, 1, 1 };
                padding[i + 1] = new double[] { 10, 10, 1, 1 };
                _margin[i] = new double[] { 0, 0, 0, 0 };
                _margin[i + 1] = new double[] { 0, 0, 0, 0 };
            }
            border[l.Count - 1] = new double[] { 1, 1, 1, 1 };
            border[l.Count - 2] = new double[] { 1, 1, 1, 1 };


            y = DrawTable(ref csv, l, numColumns, null, parAlign, font, -1, y, border, padding, _margin, null, out var tableX);

            return y;
        }

        /// <summary>
        /// Maximum density report laid out like GetT166Pdf, with the settings T209 title and a Gmm
        /// result.
        /// </summary>
        public void GetT209Pdf(PdfDocument document, TestData td)
        {
            List<string> CSV = new() { DordeVan.Properties.Settings1.Default.AashtoT209D };
            PdfPage page = document.AddPage();
            pw = page.Width;
            ph = page.Height;
            gfx = XGraphics.FromPdfPage(page);
            XFont font = new("Calibri", 12);
            double y = DrawLogoCenterPage200w100h();
            double y1 = DrawCoInfo(td.Sdata[0], font);
            if (y1 > y)
                y = y1;

            y1 = DrawCuInfo(ref CSV, td.customer.Sdata[0], font, page.Width.Point);
            if (y1 > y)
                y = y1;

            y += 20;
            y = DrawStringCentered(DordeVan.Properties.Settings1.Default.AashtoT209D, y, 16, XFontStyleEx.Bold) + 10;
            y = DrawT209ProjInfo(ref CSV, td, font, y) + 5;
            y = DrawStringCentered("* Water temperature was maintained at 25 ± 1°C", y, 8, XFontStyleEx.Regular) + 20;
            // GMB holds Fdata[11] rounded to three decimals, and is shown and exported with the
            // label Gmm.
            string GMB = Math.Round(td.Fdata[11], 3, MidpointRounding.AwayFromZero).ToString("0.000");
            CSV.Add("Gmm:," + GMB);
            DrawStringCentered("Gmm = " + GMB, y, 26, XFontStyleEx.Bold);
            AddTech(td.Sdata[11], ref CSV, document, td.Sdata[1]);
        }

        /// <summary>
        /// Label/value table for the T209 report. Masses print through float.ToString, so the
        /// number of decimals is not fixed.
        /// </summary>
        private double DrawT209ProjInfo(ref List<string> csv, TestData td, XFont font, double y)
        {
            List<string> l = GetCommon(td);
            int numColumns = 2;
            AddListString("Container Type", td.Sdata[5], ref l);
            AddListString("Mass of Dry Sample in Air", td.Fdata[0].ToString() + " grams", ref l);
            AddListString("Mass of Bowl and Sample in Water", td.Fdata[1].ToString() + " grams", ref l);
            AddListString("Mass of Bowl in Water", td.Fdata[8].ToString() + " grams", ref l);
            AddListString("Density of Sample", u.SigDig(4,td.Fdata[12]) + " g/cm³", ref l);
            AddListString("Test Method", td.Sdata[3], ref l);

            XParagraphAlignment[] parAlign = new XParagraphAlignment[l.Count];
            double[][] border = new double[l.Count][];
            double[][] _margin = new double[l.Count][];
            double[][] padding = new double[l.Count][];

            for (int i = 0; i < l.Count; i += 2)
            {
                parAlign[i] = XParagraphAlignment.Right;
                parAlign[i + 1] = XParagraphAlignment.Left;
                border[i] = new double[] { 1, 0, 1, 0 };
                border[i + 1] = new double[] { 1, 1, 1, 0 };
                padding[i] = new double[] { 10, 10, 1, 1 };
                padding[i + 1] = new double[] { 10, 10, 1, 1 };
                _margin[i] = new double[] { 0, 0, 0, 0 };
                _margin[i + 1] = new double[] { 0, 0, 0, 0 };
            }
            border[l.Count - 1] = new double[] { 1, 1, 1, 1 };
            border[l.Count - 2] = new double[] { 1, 1, 1, 1 };


            y = DrawTable(ref csv, l, numColumns, null, parAlign, font, -1, y, border, padding, _margin, null, out var tableX);

            return y;
        }

        /// <summary>
        /// Moisture report that draws the T329 summary and drying-interval tables under the T255
        /// title.
        /// </summary>
        public void GetT255Pdf(PdfDocument document, TestData td)
        {
            List<string> CSV = new() { DordeVan.Properties.Settings1.Default.AashtoT255D };
            PdfPage page = document.AddPage();
            pw = page.Width;
            ph = page.Height;
            gfx = XGraphics.FromPdfPage(page);
            XFont font = new("Calibri", 12);
            double y = DrawLogoCenterPage200w100h();
            double y1 = DrawCoInfo(td.Sdata[0], font);
            if (y1 > y)
                y = y1;

            y1 = DrawCuInfo(ref CSV, td.customer.Sdata[0], font, page.Width.Point);
            if (y1 > y)
                y = y1;

            y += 20;
            y = DrawStringCentered(DordeVan.Properties.Settings1.Default.AashtoT255D, y, 16, XFontStyleEx.Bold) + 5;
            y = DrawT329ProjInfo(ref CSV, td, font, y) + 5;
            y = DrawT329Intervals(ref CSV, td, font, y) + 5;
            AddTech(td.Sdata[11], ref CSV, document, td.Sdata[1]);
        }

        /// <summary>
        /// Ignition report: header blocks, title, and one label/value table from DrawT308ProjInfo.
        /// </summary>
        public void GetT308Pdf(PdfDocument document, TestData td)
        {
            List<string> CSV = new() { DordeVan.Properties.Settings1.Default.AashtoT308D };
            PdfPage page = document.AddPage();
            pw = page.Width;
            ph = page.Height;
            gfx = XGraphics.FromPdfPage(page);
            XFont font = new("Calibri", 12);
            double y = DrawLogoCenterPage200w100h();
            double y1 = DrawCoInfo(td.Sdata[0], font);
            if (y1 > y)
                y = y1;

            y1 = DrawCuInfo(ref CSV, td.customer.Sdata[0], font, page.Width.Point);
            if (y1 > y)
                y = y1;

            y += 20;
            y = DrawStringCentered(DordeVan.Properties.Settings1.Default.AashtoT308D, y, 16, XFontStyleEx.Bold) + 5;
            y = DrawT308ProjInfo(ref CSV, td, font, y) + 5;
            AddTech(td.Sdata[11], ref CSV, document, td.Sdata[1]);
        }

        /// <summary>
        /// T308 table. The float overload of AddListString always adds its pair, so these rows
        /// appear even when a value is zero.
        /// </summary>
        private double DrawT308ProjInfo(ref List<string> csv, TestData td, XFont font, double y)
        {
            List<string> l = GetCommon(td);
            int numColumns = 2;
            AddListString("Test Method", td.Sdata[3], ref l);
            AddListString("Correction Factor (Cf)", "%", td.Fdata[2], ref l,"0.00");
            AddListString("Temperature Compensation Factor", "%", td.Fdata[1], ref l,"0.00");
            AddListString("Test Temperature", "°C", td.Fdata[0], ref l,"0.00");
            AddListString("Moisture Content", "%", td.Fdata[3], ref l, "0.00");
            AddListString("Initial Mass", "grams", td.Fdata[8], ref l,"0.0");
            AddListString("Final Mass", "grams", td.Fdata[9], ref l,"0.0");
            // Percent loss is (initial − final) / initial × 100, so 1500.0 g and 1425.0 g give
            // 5.00. A zero initial mass gives 0.
            float p = td.Fdata[8] == 0 ? 0 : ((td.Fdata[8] - td.Fdata[9]) / td.Fdata[8]) * 100;
            AddListString("Percent Loss", "%", p, ref l,"0.00");
            AddListString("Corrected Binder Content (Pb)", "%", td.Fdata[11], ref l, "0.00");



            XParagraphAlignment[] parAlign = new XParagraphAlignment[l.Count];
            double[][] border = new double[l.Count][];
            double[][] _margin = new double[l.Count][];
            double[][] padding = new double[l.Count][];

            for (int i = 0; i < l.Count; i+=2)
            {
                parAlign[i] = XParagraphAlignment.Right;
                parAlign[i + 1] = XParagraphAlignment.Left;
                border[i] = new double[] { 1, 0, 1, 0 };
                border[i+1] = new double[] { 1, 1, 1, 0 };
                padding[i] = new double[] { 10, 10, 1, 1 };
                padding[i+1] = new double[] { 10, 10, 1, 1 };
                _margin[i] = new double[] { 0, 0, 0, 0 };
                _margin[i + 1] = new double[] { 0, 0, 0, 0 };
            }
            border[l.Count - 1] = new double[] { 1, 1, 1, 1 };
            border[l.Count - 2] = new double[] { 1, 1, 1, 1 };
            y = DrawTable(ref csv, l, numColumns, null, parAlign, font, -1, y, border, padding, _margin, null, out var tableX);

            return y;
        }



        /// <summary>
        /// Moisture report: the T329 summary table, then the table of drying intervals.
        /// </summary>
        public void GetT329Pdf(PdfDocument document, TestData td)
        {
            List<string> CSV = new() { DordeVan.Properties.Settings1.Default.AashtoT329D };
            PdfPage page = document.AddPage();
            pw = page.Width;
            ph = page.Height;
            gfx = XGraphics.FromPdfPage(page);
            XFont font = new("Calibri", 12);
            double y = DrawLogoCenterPage200w100h();
            double y1 = DrawCoInfo(td.Sdata[0], font);
            if (y1 > y)
                y = y1;

            y1 = DrawCuInfo(ref CSV, td.customer.Sdata[0], font, page.Width.Point);
            if (y1 > y)
                y = y1;

            y += 20;
            y = DrawStringCentered(DordeVan.Properties.Settings1.Default.AashtoT329D, y, 16, XFontStyleEx.Bold) + 5;
            y = DrawT329ProjInfo(ref CSV, td, font, y) + 5;
            y = DrawT329Intervals(ref CSV, td, font, y) + 5;
            AddTech(td.Sdata[11], ref CSV, document, td.Sdata[1]);
        }

        /// <summary>
        /// Four-column table of successive weighings. Each row compares a previous mass Mp with a
        /// new mass Mn, both less the container mass Fdata[0]. With Idata[4] zero nothing is drawn,
        /// no CSV rows are added, and y comes back unchanged.
        /// </summary>
        private double DrawT329Intervals(ref List<string> csv, TestData td, XFont font, double y)
        {
            List<string> l = new List<string>();
            int numColumns = 4;
            int dryCount = td.Idata[4];
            if (dryCount == 0)
                return y;
            // The header row is built from two pairs: Time, Previous (Mp), New (Mn) and % Change.
            AddListString("Time", "Previous (Mp)", ref l);
            AddListString("New (Mn)", "% Change", ref l);
            decimal Mp = (decimal)td.Fdata[2];
            decimal Mn = (decimal)td.Fdata[3];
            Mp -= (decimal)td.Fdata[0];
            Mn -= (decimal)td.Fdata[0];
            // % change is (Mp − Mn) / Mp × 100. A container of 200.0 with readings 2200.0 and
            // 2180.0 gives Mp 2000.0, Mn 1980.0 and C 1. A zero Mp gives 0.
            decimal C = Mp == 0 ? 0 : ((Mp - Mn) / Mp) * 100;
            AddListString("90 Minute Dry", u.Rf(Mp,1) + " grams", ref l);
            AddListString(u.Rf(Mn, 1) + " grams", u.Rf(C,2) + "%", ref l);
            // Readings sit in consecutive Fdata slots from index 2. The first row compares
            // Fdata[2] with Fdata[3], and loop row i compares Fdata[2 + i] with Fdata[3 + i], so
            // the loop reads up to Fdata[3 + dryCount].
            for (int i=1; i<dryCount+1;i++)
            {
                Mp = (decimal)td.Fdata[2+i];
                Mn = (decimal)td.Fdata[3+i];
                Mp -= (decimal)td.Fdata[0];
                Mn -= (decimal)td.Fdata[0];
                C = Mp == 0 ? 0 : ((Mp - Mn) / Mp) * 100;
                AddListString("30 Minute Dry", u.Rf(Mp,1) + " grams", ref l);
                AddListString(u.Rf(Mn, 1) + " grams", u.Rf(C,2) + "%", ref l);
            }
            // The final row compares the last Mn with the cooled mass Fdata[53], less the
            // container.
            AddListString("Sample Cooled", u.Rf(Mn,1) + " grams", ref l);
            Mp = Mn;
            Mn = (decimal)td.Fdata[53];
            Mn -= (decimal)td.Fdata[0];
            C = Mp == 0 ? 0 : ((Mp - Mn) / Mp) * 100;
            AddListString(u.Rf(Mn, 1) + " grams", u.Rf(C, 2) + "%", ref l);

            // Paired layout; the last four cells, which form the final row, get all border
            // entries.
            XParagraphAlignment[] parAlign = new XParagraphAlignment[l.Count];
            double[][] border = new double[l.Count][];
            double[][] _margin = new double[l.Count][];
            double[][] padding = new double[l.Count][];

            for (int i = 0; i < l.Count; i += 2)
            {
                parAlign[i] = XParagraphAlignment.Right;
                parAlign[i + 1] = XParagraphAlignment.Left;
                border[i] = new double[] { 1, 0, 1, 0 };
                border[i + 1] = new double[] { 1, 1, 1, 0 };
                padding[i] = new double[] { 10, 10, 1, 1 };
                padding[i + 1] = new double[] { 10, 10, 1, 1 };
                _margin[i] = new double[] { 0, 0, 0, 0 };
                _margin[i + 1] = new double[] { 0, 0, 0, 0 };
            }
            border[l.Count - 1] = new double[] { 1, 1, 1, 1 };
            border[l.Count - 2] = new double[] { 1, 1, 1, 1 };
            border[l.Count - 3] = new double[] { 1, 1, 1, 1 };
            border[l.Count - 4] = new double[] { 1, 1, 1, 1 };
            y = DrawTable(ref csv, l, numColumns, null, parAlign, font, -1, y, border, padding, _margin, null, out var tableX);

            return y;
        }

        /// <summary>
        /// Label/value table for the moisture reports. It holds the common pairs, an optional pan
        /// ID, the container mass, wet and dry masses with the container deducted, and the moisture
        /// Fdata[54].
        /// </summary>
        private double DrawT329ProjInfo(ref List<string> csv, TestData td, XFont font, double y)
        {
            List<string> l = GetCommon(td);
            int numColumns = 2;
            // The pan ID row is added only when Sdata[3] is not empty.
            if (td.Sdata[3].Length > 0)
            { 
                AddListString("Pan ID #", td.Sdata[3], ref l);
            }
            AddListString("Mass of Container", u.Rf((decimal)td.Fdata[0],1) + " grams", ref l);
            // Masses less container: 2200.0 g wet with a 200.0 g container shows 2000.0 g.
            decimal d = (decimal)(td.Fdata[2]-td.Fdata[0]);
            AddListString("Initial Wet Mass", u.Rf((decimal)td.Fdata[2],1) + " grams (Less Container: " + u.Rf(d,1) +" grams)", ref l);
            d = (decimal)(td.Fdata[53]-td.Fdata[0]);
            AddListString("Final Dry Mass", u.Rf((decimal)td.Fdata[53],1) + " grams (Less Container: " + u.Rf(d,1) + " grams)", ref l);
            AddListString("Moisture", u.Rf((decimal)td.Fdata[54],2) + "%", ref l);


            XParagraphAlignment[] parAlign = new XParagraphAlignment[l.Count];
            double[][] border = new double[l.Count][];
            double[][] _margin = new double[l.Count][];
            double[][] padding = new double[l.Count][];

            for (int i = 0; i < l.Count; i += 2)
            {
                parAlign[i] = XParagraphAlignment.Right;
                parAlign[i + 1] = XParagraphAlignment.Left;
                border[i] = new double[] { 1, 0, 1, 0 };
                border[i + 1] = new double[] { 1, 1, 1, 0 };
                padding[i] = new double[] { 10, 10, 1, 1 };
                padding[i + 1] = new double[] { 10, 10, 1, 1 };
                _margin[i] = new double[] { 0, 0, 0, 0 };
                _margin[i + 1] = new double[] { 0, 0, 0, 0 };
            }
            border[l.Count - 1] = new double[] { 1, 1, 1, 1 };
            border[l.Count - 2] = new double[] { 1, 1, 1, 1 };


            y = DrawTable(ref csv, l, numColumns, null, parAlign, font, -1, y, border, padding, _margin, null, out var tableX);

            return y;
        }

        /// <summary>
        /// Bulk gravity report for sealed specimens: header blocks, title, the T331 table, a
        /// footnote, and the Gmb value from u.SigDig(4, Fdata[11]).
        /// </summary>
        public void GetT331Pdf(PdfDocument document, TestData td)
        {
            List<string> CSV = new() { DordeVan.Properties.Settings1.Default.AashtoT331D };
            PdfPage page = document.AddPage();
            pw = page.Width;
            ph = page.Height;
            gfx = XGraphics.FromPdfPage(page);
            XFont font = new("Calibri", 12);
            double y = DrawLogoCenterPage200w100h();
            double y1 = DrawCoInfo(td.Sdata[0], font);
            if (y1 > y)
                y = y1;

            y1 = DrawCuInfo(ref CSV, td.customer.Sdata[0], font, page.Width.Point);
            if (y1 > y)
                y = y1;

            y += 20;
            y = DrawStringCentered(DordeVan.Properties.Settings1.Default.AashtoT331D, y, 16, XFontStyleEx.Bold) + 5;
            y = DrawT331ProjInfo(ref CSV, td, font, y) + 5;
            y = DrawStringCentered("* Sample cooled to 25 ± 1°C and water temperature was maintained at 25 ± 1°C", y, 8, XFontStyleEx.Regular) + 20;
            string GMB = u.SigDig(4, td.Fdata[11]).ToString();
            DrawStringCentered("Gmb = " + GMB, y, 26, XFontStyleEx.Bold);
            // The CSV gets the same Gmb text before AddTech writes the file.
            CSV.Add("Gmb:," + GMB);
            AddTech(td.Sdata[11],ref CSV, document, td.Sdata[1]);
        }

        /// <summary>
        /// Label/value table for sealed-specimen tests. The air voids, diameter and thickness rows
        /// appear only when nonzero, through AddListStringNo0.
        /// </summary>
        private double DrawT331ProjInfo(ref List<string> csv, TestData td, XFont font, double y)
        {
            List<string> l = GetCommon(td);
            int numColumns = 2;
            AddListStringNo0("%Air Voids", "", td.Fdata[15],  ref l,"0.##");
            // An empty format string prints the float in its default form, followed by " mm".
            AddListStringNo0("Diameter", "mm", td.Fdata[16], ref l, "");
            AddListStringNo0("Thickness", "mm", td.Fdata[17], ref l, "");
            AddListString("Initial Dry Specimen Mass", td.Fdata[0].ToString() + " grams", ref l);
            AddListString("Mass of Bag", td.Fdata[1].ToString() + " grams", ref l);
            AddListString("Submerged Mass of Sealed Specimen", td.Fdata[5].ToString() + " grams", ref l);
            AddListString("Final Mass of Specimen", td.Fdata[8].ToString() + " grams", ref l);
            string key = "Apparent Specific Gravity of Bag";
            // Fdata[10] is rounded to three decimals away from zero and printed in the double's
            // default form, so 1.0 prints as "1".
            double d = Math.Round(td.Fdata[10], 3, MidpointRounding.AwayFromZero);
            AddListString(key,  d.ToString()+ " grams", ref l);
            AddListString("Density of Sample", u.SigDig(4, td.Fdata[12]) + " g/cm³", ref l);


            XParagraphAlignment[] parAlign = new XParagraphAlignment[l.Count];
            double[][] border = new double[l.Count][];
            double[][] _margin = new double[l.Count][];
            double[][] padding = new double[l.Count][];

            for (int i = 0; i < l.Count; i+=2)
            {
                parAlign[i] = XParagraphAlignment.Right;
                parAlign[i + 1] = XParagraphAlignment.Left;
                border[i] = new double[] { 1, 0, 1, 0 };
                border[i + 1] = new double[] { 1, 1, 1, 0 };
                padding[i] = new double[] { 10, 10, 1, 1 };
                padding[i + 1] = new double[] { 10, 10, 1, 1 };
                _margin[i] = new double[] { 0, 0, 0, 0 };
                _margin[i + 1] = new double[] { 0, 0, 0, 0 };
            }
            border[l.Count - 1] = new double[] { 1, 1, 1, 1 };
            border[l.Count - 2] = new double[] { 1, 1, 1, 1 };


            y = DrawTable(ref csv, l, numColumns, null, parAlign, font, -1, y, border, padding, _margin, null, out var tableX);

            return y;
        }

        /// <summary>
        /// Vacuum-sealing bulk gravity report: a fixed title, a second title line, and the same
        /// table as the T331 report.
        /// </summary>
        public void GetD6752Pdf(PdfDocument document, TestData td)
        {
            string Method = "ASTM D6752 Bulk Specific Gravity and Density";
            List<string> CSV = new() { Method };
            PdfPage page = document.AddPage();
            pw = page.Width;
            ph = page.Height;
            gfx = XGraphics.FromPdfPage(page);
            XFont font = new("Calibri", 12);
            double y = DrawLogoCenterPage200w100h();
            double y1 = DrawCoInfo(td.Sdata[0], font);
            if (y1 > y)
                y = y1;

            y1 = DrawCuInfo(ref CSV, td.customer.Sdata[0], font, page.Width.Point);
            if (y1 > y)
                y = y1;


            y += 20;
            y = DrawStringCentered(Method, y, 16, XFontStyleEx.Bold) + 5;
            y = DrawStringCentered("Using Automatic Vacuum Sealing Method", y, 16, XFontStyleEx.Bold) + 5;
            // Uses DrawT331ProjInfo, so the optional air voids, diameter and thickness rows appear
            // here too.
            y = DrawT331ProjInfo(ref CSV, td, font, y) + 5;
            y = DrawStringCentered("* Sample cooled to room temperature and water temperature was maintained at 25 ± 1°C", y, 8, XFontStyleEx.Regular) + 20;
            string GMB = u.SigDig(4, td.Fdata[11]).ToString();
            DrawStringCentered("Gmb = " + GMB, y, 26, XFontStyleEx.Bold);
            CSV.Add("Gmb:," + GMB);
            AddTech(td.Sdata[11],ref CSV, document, td.Sdata[1]);
        }

        /// <summary>
        /// Builds the rows of DrawT331ProjInfo without the air voids, diameter and thickness rows,
        /// and draws them as a two-column table.
        /// </summary>
        private double DrawD6752ProjInfo(ref List<string> csv, TestData td, XFont font, double y)
        {
            List<string> l = GetCommon(td);
            int numColumns = 2;
            AddListString("Initial Dry Specimen Mass", td.Fdata[0].ToString() + " grams", ref l);
            AddListString("Mass of Bag", td.Fdata[1].ToString() + " grams", ref l);
            AddListString("Submerged Mass of Sealed Specimen", td.Fdata[5].ToString() + " grams", ref l);
            AddListString("Final Mass of Specimen", td.Fdata[8].ToString() + " grams", ref l);
            string key = "Apparent Specific Gravity of Bag";
            double d = Math.Round(td.Fdata[10], 3, MidpointRounding.AwayFromZero);
            AddListString(key, d.ToString() + " grams", ref l);
            AddListString("Density of Sample", u.SigDig(4, td.Fdata[12]) + " g/cm³", ref l);


            XParagraphAlignment[] parAlign = new XParagraphAlignment[l.Count];
            double[][] border = new double[l.Count][];
            double[][] _margin = new double[l.Count][];
            double[][] padding = new double[l.Count][];

            for (int i = 0; i < l.Count; i += 2)
            {
                parAlign[i] = XParagraphAlignment.Right;
                parAlign[i + 1] = XParagraphAlignment.Left;
                border[i] = new double[] { 1, 0, 1, 0 };
                border[i + 1] = new double[] { 1, 1, 1, 0 };
                padding[i] = new double[] { 10, 10, 1, 1 };
                padding[i + 1] = new double[] { 10, 10, 1, 1 };
                _margin[i] = new double[] { 0, 0, 0, 0 };
                _margin[i + 1] = new double[] { 0, 0, 0, 0 };
            }
            border[l.Count - 1] = new double[] { 1, 1, 1, 1 };
            border[l.Count - 2] = new double[] { 1, 1, 1, 1 };


            y = DrawTable(ref csv, l, numColumns, null, parAlign, font, -1, y, border, padding, _margin, null, out d);

            return y;
        }

        /// <summary>
        /// Bulk gravity report for non-absorptive specimens, using the T166 table under a fixed
        /// two-line title.
        /// </summary>
        public void GetD2726Pdf(PdfDocument document, TestData td)
        {
            string  Method = "ASTM D2726 Bulk Specific Gravity and Density" ;
            List<string> CSV = new() { Method };
            PdfPage page = document.AddPage();
            pw = page.Width;
            ph = page.Height;
            gfx = XGraphics.FromPdfPage(page);
            XFont font = new("Calibri", 12);
            double y = DrawLogoCenterPage200w100h();
            double y1 = DrawCoInfo(td.Sdata[0], font);
            if (y1 > y)
                y = y1;

            y1 = DrawCuInfo(ref CSV, td.customer.Sdata[0], font, page.Width.Point);
            if (y1 > y)
                y = y1;


            y += 20;
            y = DrawStringCentered(Method, y, 16, XFontStyleEx.Bold) + 5;
            y = DrawStringCentered("of Non-Absorptive Compacted Asphalt Mixtures", y, 16, XFontStyleEx.Bold) + 5;
            y = DrawT166ProjInfo(ref CSV, td, font, y) + 5;
            y = DrawStringCentered("* Sample cooled to room temperature and water temperature was maintained at 25 ± 1°C", y, 8, XFontStyleEx.Regular) + 20;
            string GMB = u.SigDig(4, td.Fdata[11]).ToString();
            DrawStringCentered("Gmb = " + GMB, y, 26, XFontStyleEx.Bold);
            CSV.Add("Gmb:," + GMB);
            AddTech(td.Sdata[11], ref CSV, document, td.Sdata[1]);
        }

        /// <summary>
        /// Maximum gravity report with a fixed two-line title and the D2041 table, where the
        /// container type in Sdata[3] picks which masses are shown.
        /// </summary>
        public void GetD2041Pdf(PdfDocument document, TestData td)
        {
            string Method = "ASTM D2041 Theoretical Maximum Specific Gravity";
            List<string> CSV = new() { Method };
            PdfPage page = document.AddPage();
            pw = page.Width;
            ph = page.Height;
            gfx = XGraphics.FromPdfPage(page);
            XFont font = new("Calibri", 12);
            double y = DrawLogoCenterPage200w100h();
            double y1 = DrawCoInfo(td.Sdata[0], font);
            if (y1 > y)
                y = y1;

            y1 = DrawCuInfo(ref CSV, td.customer.Sdata[0], font, page.Width.Point);
            if (y1 > y)
                y = y1;

            y += 20;
           y = DrawStringCentered(Method, y, 16, XFontStyleEx.Bold);
           y = DrawStringCentered("and Density of Asphalt Mixtures (Gmb)", y, 16, XFontStyleEx.Bold) + 10;
            // A zero Fdata[14] gets the temperature footnote. A nonzero one is printed as a table
            // row instead, and only 10 points of space are added here.
            if (td.Fdata[14] ==0)
                y = DrawStringCentered("* Water temperature was maintained at 25 ± 1°C", y, 8, XFontStyleEx.Regular) + 20;
            else
                y += 10;
            // Here the table is drawn after the footnote, whereas GetT166Pdf draws the footnote
            // after the table.
            y = DrawD2041ProjInfo(ref CSV, td, font, y) + 5;

            // Fdata[11] is rounded to three decimals, and is shown and exported as Gmm.
            string GMB = Math.Round(td.Fdata[11], 3, MidpointRounding.AwayFromZero).ToString("0.000");
            DrawStringCentered("Gmm = " + GMB, y, 26, XFontStyleEx.Bold);
            CSV.Add("Gmm:," + GMB);
            AddTech(td.Sdata[11], ref CSV, document, td.Sdata[1]);
        }

        /// <summary>
        /// Label/value table whose mass rows depend on Sdata[3], the test method text that also
        /// gets its own row.
        /// </summary>
        private double DrawD2041ProjInfo(ref List<string> csv, TestData td, XFont font, double y)
        {
            List<string> l = GetCommon(td);
            int numColumns = 2;
            AddListString("Container Type", td.Sdata[5], ref l);
            AddListString("Mass of Dry Sample in Air Mass 'A'", td.Fdata[0].ToString() + " grams", ref l);

            // Lower-cased match: "Bowl in Air" and "Flask" show masses D and E from Fdata[9] and
            // Fdata[5]. Any other text shows bowl masses B and C from Fdata[1] and Fdata[8].
            switch (td.Sdata[3].ToLower())
            {
                case "bowl in air":
                    AddListString("Mass of Lid and Bowl with Water Mass 'D'", td.Fdata[9].ToString() + " grams", ref l);
                    AddListString("mass of Lid, Bowl, Sample, and water Mass 'E'" , td.Fdata[5].ToString() + " grams", ref l);
                    break;
                case "flask":
                    AddListString("Mass of Cover Plate and Flask Filled with Water Mass 'D'" , td.Fdata[9].ToString() + " grams", ref l);
                    AddListString("Mass of Flask, Cover Plate, Sample, and Water Mass 'E'", td.Fdata[5].ToString() + " grams", ref l);
                    break;
                default:
                    AddListString("Mass of Bowl Under Water Mass'B'", td.Fdata[1].ToString() + " grams", ref l);
                    AddListString("Mass of Bowl and Sample Under Water Mass 'C'", td.Fdata[8].ToString() + " grams", ref l);
                    break;
            }

            AddListString("Density of Sample", u.SigDig(4, td.Fdata[12]) + " g/cm³", ref l);
            // The water temperature row appears only for a nonzero Fdata[14], matching the
            // footnote choice in GetD2041Pdf.
            if (td.Fdata[14] != 0)
                AddListString("Water Temperature", td.Fdata[14].ToString("0.#") + " °C", ref l);
            AddListString("Test Method", td.Sdata[3], ref l);

            XParagraphAlignment[] parAlign = new XParagraphAlignment[l.Count];
            double[][] border = new double[l.Count][];
            double[][] _margin = new double[l.Count][];
            double[][] padding = new double[l.Count][];

            for (int i = 0; i < l.Count; i += 2)
            {
                parAlign[i] = XParagraphAlignment.Right;
                parAlign[i + 1] = XParagraphAlignment.Left;
                border[i] = new double[] { 1, 0, 1, 0 };
                border[i + 1] = new double[] { 1, 1, 1, 0 };
                padding[i] = new double[] { 10, 10, 1, 1 };
                padding[i + 1] = new double[] { 10, 10, 1, 1 };
                _margin[i] = new double[] { 0, 0, 0, 0 };
                _margin[i + 1] = new double[] { 0, 0, 0, 0 };
            }
            border[l.Count - 1] = new double[] { 1, 1, 1, 1 };
            border[l.Count - 2] = new double[] { 1, 1, 1, 1 };


            y = DrawTable(ref csv, l, numColumns, null, parAlign, font, -1, y, border, padding, _margin, null, out var tableX);

            return y;
        }

        /// <summary>
        /// Void summary report: header blocks, a title, and DrawT269ProjInfo, which draws all of
        /// its tables itself.
        /// </summary>
        public void GetT269Pdf(PdfDocument document, TestData td)
        {
            List<string> CSV = new() { DordeVan.Properties.Settings1.Default.AashtoT269D };
            PdfPage page = document.AddPage();
            pw = page.Width;
            ph = page.Height;
            gfx = XGraphics.FromPdfPage(page);
            XFont font = new("Calibri", 10);
            double y = DrawLogoCenterPage200w100h();
            double y1 = DrawCoInfo(td.Sdata[0], font);
            if (y1 > y)
                y = y1;

            y1 = DrawCuInfo(ref CSV, td.customer.Sdata[0], font, page.Width.Point);
            if (y1 > y)
                y = y1;

            y += 9;
            y = DrawStringCentered(DordeVan.Properties.Settings1.Default.AashtoT269D, y, 15, XFontStyleEx.Bold) + 4;
            y = DrawT269ProjInfo(ref CSV, td, font, y) + 3;
            AddTech(td.Sdata[11], ref CSV, document, td.Sdata[1]);

        }

        /// <summary>
        /// Draws up to four tables: a project header, voids per path with an average, and the Gmb
        /// and Gmm tests referenced by those paths, loaded from their files.
        /// </summary>
        private double DrawT269ProjInfo(ref List<string> csv, TestData td, XFont font, double y)
        {
            // l holds the cells of the table being built and is cleared between tables. g and p
            // collect distinct, existing file paths of referenced Gmb and Gmm tests, and f1 to f5
            // collect per-path values for the averages.
            List<string> l = new List<string>();
            List<string> p = new List<string>();
            List<string> g = new List<string>();
            List<float> f1 = new List<float>();
            List<float> f2 = new List<float>();
            List<float> f3 = new List<float>();
            List<float> f4 = new List<float>();
            List<float> f5 = new List<float>();
            int numColumns = 4;
            // div starts at 10 and rises for each referenced Gmb file of type 0 or 5; above 10 the
            // Gmb table gets its bag columns.
            int div = 10;
            // The incoming font is replaced with 9 pt for every table here.
            font = new("Calibri", 9);
            // Header pairs; AddListString drops any pair whose value is blank.
            AddListString("Project #:", td.Sdata[9] , ref l);
            AddListString("Project Name:",  td.Sdata[2] , ref l);
            AddListString("Test Date:",  td.Sdata[7] , ref l);
            AddListString("Date Received:",  td.Sdata[8] , ref l);


            XParagraphAlignment[] parAlign = new XParagraphAlignment[l.Count];
            double[][] border = new double[l.Count][];
            double[][] _margin = new double[l.Count][];
            double[][] padding = new double[l.Count][];
            int[] span = new int[l.Count];

            // Header cells use only border entry 3, with a margin of 1 at entry 3.
            for (int i = 0; i < l.Count; i += 2)
            {
                parAlign[i] = XParagraphAlignment.Right;
                parAlign[i + 1] = XParagraphAlignment.Left;
                border[i] = new double[] { 0, 0, 0, 1 };
                border[i + 1] = new double[] { 0, 0, 0, 1 };
                padding[i] = new double[] { 0, 5, 1, 1 };
                padding[i + 1] = new double[] { 0, 0, 1, 1 };
                _margin[i] = new double[] { 0, 0, 0, 1 };
                _margin[i + 1] = new double[] { 0, 0, 0, 1 };
                span[i] = 1;
                span[i+1] = 1;
            }
            // Extra horizontal margin after the first value cell separates the two pairs of the
            // header row.
            _margin[1] = new double[] { 0, 10, 0, 0};
            // Column widths are measured first, then both value columns are fixed at 190 points.
            var widths = getColumnWidths(l, numColumns, span, font, padding, _margin);
            widths[1].Width = 190;
            widths[3].Width = 190;


            y = DrawTable(ref csv, l, numColumns, span, parAlign, font, -1, y, border, padding, _margin, widths, out _) + 10;
            // First pass over the paths, up to Settings MaxPaths. Path i reads Gmb Fdata[50 + i],
            // Gmm Fdata[60 + i], voids Fdata[70 + i], compaction Fdata[80 + i] and absorption
            // Fdata[90 + i], as the voids table's columns show. These blocks start 10 apart.
            for(int i =0; i<DordeVan.Properties.Settings1.Default.MaxPaths; i++)
            {
                var vpG = td.Fdata[70+i];
                // A path counts only when voids, Gmb and Gmm are all nonzero. The second pass
                // applies the same test, so rows and averages line up.
                if (vpG!=0 && td.Fdata[50 + i] != 0 && td.Fdata[60 + i] != 0)
                {
                    f1.Add(td.Fdata[50+i]);
                    f2.Add(td.Fdata[60+ i]);
                    f5.Add(td.Fdata[70 + i]);
                    // Compaction and absorption are collected only when positive, and any entry
                    // turns on that column for every row.
                    if (td.Fdata[80 + i] > 0)
                        f3.Add(td.Fdata[80 + i]);
                    if (td.Fdata[90 + i] > 0)
                        f4.Add(td.Fdata[90 + i]);
                    // The referenced Gmb file Sdata[22 + i] is kept once per distinct path, and
                    // only when the file exists. u.GetTdTestType types 0 and 5 raise div.
                    if (td.Sdata[22+i].Length>0 && File.Exists(td.Sdata[22+i]) && g.IndexOf(td.Sdata[22 + i])<0)
                    {
                        g.Add(td.Sdata[22 + i]);
                        int type = u.GetTdTestType(td.Sdata[22 + i]);
                        if (type==0 || type ==5)
                        {
                            div++;
                        }
                    }
                    // The referenced Gmm file Sdata[12 + i] is kept under the same rules, without
                    // a type check.
                    if (td.Sdata[12 + i].Length > 0 && File.Exists(td.Sdata[12 + i]) && p.IndexOf(td.Sdata[12 + i]) < 0)
                    {
                        p.Add(td.Sdata[12 + i]);
                    }

                }
            }

            y = DrawStringCentered("% Voids", y, 12, XFontStyleEx.Bold);
            l.Clear();
            l.Add("Lab #");
            l.Add("Sample #");
            l.Add("Gmb");
            l.Add("Gmm");
            if (f3.Count > 0)
                l.Add("Compaction");
            if (f4.Count > 0)
                l.Add("Absorption");
            // The header ends with Voids, and numColumns is taken from it: 5 to 7, depending on
            // the optional columns.
            l.Add("Voids");
            numColumns = l.Count;
            for (int i = 0; i < DordeVan.Properties.Settings1.Default.MaxPaths; i++)
            {
                var vpG = td.Fdata[70 + i];
                if (vpG != 0 && td.Fdata[50 + i] != 0 && td.Fdata[60 + i] != 0)
                {
                    // The lab number merges Sdata[32 + i] and Sdata[52 + i]. Values equal after
                    // trimming and ignoring case show once ("a1" and "A1 " give "a1"). Different
                    // values are joined ("A1 / B2"), a blank one shows the other, and two blanks
                    // show "NA".
                    var t1 = td.Sdata[32 + i];
                    var t2 = td.Sdata[52 + i];
                    if (t1.Length>0 && t2.Length>0)
                    { 
                        if (t1.Trim().ToUpper().Equals(t2.Trim().ToUpper()))
                            l.Add(t1.Trim());
                        else
                            l.Add(t1.Trim() + " / " + t2.Trim());
                    }
                    else if (t1.Trim().Length > 0)
                        l.Add(t1.Trim());
                    else if (t2.Trim().Length>0)
                        l.Add(t2.Trim());
                    else
                        l.Add("NA");
                    // The sample number merges Sdata[42 + i] and Sdata[62 + i] by the same rule.
                    t1 = td.Sdata[42 + i];
                    t2 = td.Sdata[62 + i];
                    if (t1.Length > 0 && t2.Length > 0)
                    {
                        if (t1.Trim().ToUpper().Equals(t2.Trim().ToUpper()))
                            l.Add(t1.Trim());
                        else
                            l.Add(t1.Trim() + " / " + t2.Trim());
                    }
                    else if (t1.Trim().Length > 0)
                        l.Add(t1.Trim());
                    else if (t2.Trim().Length > 0)
                        l.Add(t2.Trim());
                    else
                        l.Add("NA");
                    l.Add(u.Rf((decimal)td.Fdata[50 + i],3));
                    l.Add(u.Rf((decimal)td.Fdata[60 + i],3));
                    if (f3.Count > 0)
                        l.Add(u.Rf((decimal)td.Fdata[80 + i], 1)+" %");
                    if (f4.Count > 0)
                    {
                        // Absorption prints "NA" for a path whose value is zero or less; the
                        // column exists because another path has a value.
                        if (td.Fdata[90+i]<=0)
                            l.Add("NA");
                        else
                            l.Add(u.Rf((decimal)td.Fdata[90 + i], 1) + " %");
                    }
                    l.Add(u.Rf((decimal)td.Fdata[70+i],1)+" %");
                }
            }
            // The average row appears only for two or more paths. Compaction and absorption
            // averages cover only their positive entries, so a path without one does not pull the
            // mean down.
            if (f5.Count>1)
            {
                // A single-space first cell fills the lab number column.
                l.Add(" ");
                l.Add("Average");
                l.Add(f1.Average().ToString("0.000"));
                l.Add(f2.Average().ToString("0.000"));
                if (f3.Count > 0)
                    l.Add(f3.Average().ToString("0.0")+ " %");
                if (f4.Count > 0)
                    l.Add(f4.Average().ToString("0.0")+ " %");
                l.Add(f5.Average().ToString("0.0")+ " %");
            }
            // GetCellValues expects whole rows. This holds because each path row and the average
            // row add exactly numColumns cells.
            GetCellValues(numColumns, l.Count, out parAlign,out border, out padding, out _margin);

            y = DrawTable(ref csv, l, numColumns, null, parAlign, font, -1, y, border, padding, _margin, null, out _) + 5;
            string testList = "";
            // Referenced Gmb tests table. The Bag ASG and Bag columns appear when div is above 10,
            // and Absorption when any path had one.
            if (g.Count>0)
            {
                double y1;

                y = DrawStringCentered("Referenced Gmb Tests", y, 12, XFontStyleEx.Bold);
                l.Clear();
                l.Add("Test");
                l.Add("Lab #");
                l.Add("Sample #");
                l.Add("Dry Mass");
                l.Add("Submerged");
                l.Add("Final");
                if (div>10)
                {
                    l.Add("Bag ASG");
                    l.Add("Bag");
                }

                if (f4.Count > 0)
                    l.Add("Absorption");

                l.Add("Density");
                l.Add("Gmb");
                numColumns = l.Count;
                TestData x;
                decimal DM, SM, FM, BagM, WaterM, ABS, gmb;
                for (int i=0; i < g.Count; i++)
                {
                    // Each referenced file is loaded through u.GetTd, and its type in Idata[3]
                    // picks which Fdata slots fill the columns.
                    x = u.GetTd(g[i]);
                    DM = (decimal)x.Fdata[0];
                    SM = (decimal)x.Fdata[1];
                    FM = (decimal)x.Fdata[8];
                    BagM = (decimal)x.Fdata[5];
                    ABS = (decimal)x.Fdata[13];
                    WaterM = (decimal)x.Fdata[10];
                    gmb = (decimal)x.Fdata[11];
                    // The defaults above suit types 2 and 4 (submerged Fdata[8], final Fdata[1]),
                    // which also zero both bag values so they print "NA". Types 0 and 5 instead
                    // read submerged Fdata[5], final Fdata[8], bag mass Fdata[1] and bag gravity
                    // Fdata[10], with absorption 0.
                    switch(x.Idata[3])
                    {
                        case 2: 
                            WaterM = 0;
                            BagM = WaterM;
                            testList = "T 166";
                            break;
                        case 0:
                            testList = "T 331";
                            SM = (decimal)x.Fdata[8];
                            FM = (decimal)x.Fdata[5];
                            BagM = (decimal)x.Fdata[1];
                            WaterM = (decimal)x.Fdata[10];
                            DM = (decimal)x.Fdata[0];
                            ABS = 0;
                            break;
                        case 4: 
                            testList = "D2726";
                            WaterM = 0;
                            BagM = WaterM;
                            break;
                        case 5: 
                            testList = "D6752";
                            SM = (decimal)x.Fdata[8];
                            FM = (decimal)x.Fdata[5];
                            BagM = (decimal)x.Fdata[1];
                            WaterM = (decimal)x.Fdata[10];
                            DM = (decimal)x.Fdata[0];
                            ABS = 0;
                            break;
                    }

                    l.Add(testList);
                    l.Add(x.Sdata[6]);
                    l.Add(x.Sdata[9]);
                    // Column order is dry (DM), submerged (FM), final (SM).
                    l.Add(Math.Round(DM, 1, MidpointRounding.AwayFromZero).ToString("0.0")+" g");
                    l.Add(Math.Round(FM, 1, MidpointRounding.AwayFromZero).ToString("0.0") + " g");
                    l.Add(Math.Round(SM, 1, MidpointRounding.AwayFromZero).ToString("0.0") + " g");
                    if (div > 10)
                    {
                        // Bag ASG shows WaterM and Bag shows BagM, each "NA" when zero or less.
                        string r = (WaterM <= 0) ? "NA" : Math.Round(WaterM, 1, MidpointRounding.AwayFromZero).ToString("0.0");
                        l.Add(r);
                        r = (BagM <= 0) ? "NA" : Math.Round(BagM, 3, MidpointRounding.AwayFromZero).ToString("0.0") + " g";
                        l.Add(r);
                    }
                    if (f4.Count > 0)
                    {
                        string r = ABS <= 0 ? "NA" : Math.Round(ABS, 3, MidpointRounding.AwayFromZero).ToString("0.0") + " %";
                        l.Add(r);
                    }
                    // Density is Gmb × 0.997 to three decimals, so a Gmb of 2.345 gives 2.338
                    // g/cm³.
                    l.Add(Math.Round(gmb * 0.997M, 3, MidpointRounding.AwayFromZero).ToString("0.000") + " g/cm³");
                    l.Add(Math.Round(gmb, 3, MidpointRounding.AwayFromZero).ToString("0.000"));
                }
                GetCellValues(numColumns, l.Count, out parAlign, out border, out padding, out _margin);

                y = DrawTable(ref csv, l, numColumns, null, parAlign, font, -1, y, border, padding, _margin, null, out y1) + 5;
            }
            // Referenced Gmm tests table with eight fixed columns.
            if (p.Count > 0)
            {
                double y1;

                y = DrawStringCentered("Referenced Gmm Tests", y, 12, XFontStyleEx.Bold);
                l.Clear();
                l.Add("Test");
                l.Add("Lab #");
                l.Add("Sample #");
                l.Add("Dry Mass");
                l.Add("Bowl+Sample in water");
                l.Add("Bowl in Water");
                l.Add("Density");
                l.Add("Gmm");
                numColumns = l.Count;
                TestData x;
                decimal DM, A, B, gmm;
                for (int i = 0; i < p.Count; i++)
                {
                    x = u.GetTd(p[i]);
                    DM = (decimal)x.Fdata[0];
                    A = (decimal)x.Fdata[1];
                    B = (decimal)x.Fdata[8];
                    gmm = (decimal)x.Fdata[11];
                    decimal div2 = 1;
                    // Type 1 shows Fdata[1] and Fdata[8] as the bowl+sample and bowl masses. Type
                    // 3 remaps them by container text, as in DrawD2041ProjInfo: bowl in air and
                    // flask both use Fdata[9] and Fdata[5], but in opposite columns.
                    switch (x.Idata[3])
                    {
                        case 1: //T209
                            testList = "T 209";
                            div2 = (decimal)x.Fdata[0] - ((decimal)x.Fdata[1] - (decimal)x.Fdata[8]);
                            break;
                        case 3: //D2041
                            testList = "D2041";
                            switch (x.Sdata[3].ToLower())
                            {
                                case "bowl in air":
                                    B = (decimal)x.Fdata[9];
                                    A = (decimal)x.Fdata[5];
                                    div2 = DM + B - A;
                                    break;
                                case "flask":
                                    A = (decimal)x.Fdata[9];
                                    B = (decimal)x.Fdata[5];
                                    div2 = DM + A - B;
                                    break;
                                default:
                                    B = (decimal)x.Fdata[1];
                                    A = (decimal)x.Fdata[8];
                                    div2 = DM - (A - B);
                                    break;
                            }
                            break;
                    }
                    l.Add(testList);
                    l.Add(x.Sdata[6]);
                    l.Add(x.Sdata[9]);
                    l.Add(Math.Round(DM, 1, MidpointRounding.AwayFromZero).ToString("0.0") + " g");
                    l.Add(Math.Round(A, 1, MidpointRounding.AwayFromZero).ToString("0.0") + " g");
                    l.Add(Math.Round(B, 1, MidpointRounding.AwayFromZero).ToString("0.0") + " g");
                    // Density is Gmm × 0.997 to three decimals, as in the Gmb table.
                    l.Add(Math.Round(gmm*0.997M, 3, MidpointRounding.AwayFromZero).ToString("0.000") + " g/cm³");
                    l.Add(Math.Round(gmm, 3, MidpointRounding.AwayFromZero).ToString("0.000"));
 
                }
                GetCellValues(numColumns, l.Count, out parAlign, out border, out padding, out _margin);

                y = DrawTable(ref csv, l, numColumns, null, parAlign, font, -1, y, border, padding, _margin, null, out y1) + 5;
            }
            return y;
        }

        /// <summary>
        /// QA/QC report: a summary page, followed by one page per linked test file whose stored
        /// type matches its slot.
        /// </summary>
        public void GetQAQCPdf(PdfDocument document, TestData td)
        {
            List<string> CSV = new() { DordeVan.Properties.Settings1.Default.QAQCD };
            // Each linked file adds one to TotalPages only when its type matches, so the footer
            // count equals the pages AddTest adds. Slots: Sdata[14] type 6, [15] type 9, [13] type
            // 7, [12] type 8, [16] type 1, and [32] to [34] type 2.
            TotalPages += CountTest(6,td.Sdata[14]);
            TotalPages += CountTest(9, td.Sdata[15]);
            TotalPages += CountTest(7, td.Sdata[13]);
            TotalPages += CountTest(8, td.Sdata[12]);
            TotalPages += CountTest(1, td.Sdata[16]);
            TotalPages += CountTest(2, td.Sdata[32]);
            TotalPages += CountTest(2, td.Sdata[33]);
            TotalPages += CountTest(2, td.Sdata[34]);
            PdfPage page = document.AddPage();
            pw = page.Width;
            ph = page.Height;
            gfx = XGraphics.FromPdfPage(page);
            XFont font = new("Calibri", 10);
            double y = DrawLogoCenterPage200w100h();
            double y1 = DrawCoInfo(td.Sdata[0], font);
            if (y1 > y)
                y = y1;

            y1 = DrawCuInfo(ref CSV, td.customer.Sdata[0], font, page.Width.Point);
            if (y1 > y)
                y = y1;

            y += 9;
            y = DrawStringCentered(DordeVan.Properties.Settings1.Default.QAQCD, y, 15, XFontStyleEx.Bold) + 4;
            y = DrawQaQcSummary(ref CSV, td, font, y) + 3;
            AddTech(td.Sdata[11], ref CSV, document, td.Sdata[1]);
            // The summary page's footer was drawn with the current PageNo, so it is raised before
            // the linked reports. Each CreatePdf call raises it again after its own page.
            PageNo++;
            // Same slots and order as the counts above; each matching file is drawn through
            // CreatePdf.
            AddTest(6, td.Sdata[14], document);
            AddTest(9, td.Sdata[15], document);
            AddTest(7, td.Sdata[13], document);
            AddTest(8, td.Sdata[12], document);
            AddTest(1, td.Sdata[16], document);
            AddTest(2, td.Sdata[32], document);
            AddTest(2, td.Sdata[33], document);
            AddTest(2, td.Sdata[34], document);
        }

        /// <summary>
        /// Returns 1 when the file at path, loaded through u.GetTd, has the given type in Idata[3],
        /// and 0 otherwise.
        /// </summary>
        private int CountTest(int type, string path)
        {
            int cnt = 0;
            TestData td = u.GetTd(path);
            if (td.Idata[3] == type)
                cnt++;
            return cnt;
        }
        /// <summary>
        /// Adds the file's report page through CreatePdf only when its stored type equals type.
        /// </summary>
        private void AddTest(int type, string path, PdfDocument document)
        {
            TestData td = u.GetTd(path);
            if  (td.Idata[3] == type)
                CreatePdf(document, td,false);
        }
        /// <summary>
        /// Summary page body: a full-width grid of values, then a left column of small tables at x
        /// = 20 (moisture, ignition, Gmm, gyratory heights, Gmb). A right column (gradation, hot
        /// bins) sits 10 points right of the widest left table, followed by a fixed signature note.
        /// Returns the y below the top grid.
        /// </summary>
        private double DrawQaQcSummary(ref List<string> csv, TestData td, XFont font, double y)
        {
            List<string> l = new List<string>();
            // Eight columns hold four label/value pairs per row, so the twenty pairs below form
            // five rows.
            int numColumns = 8;
            font = new("Calibri", 8);

            // A blank text value makes AddListString drop its pair, shifting every later pair one
            // slot along the grid.
            AddListString("Sample Date", td.Sdata[5], ref l);
            AddListString("JMF Number", td.Sdata[8], ref l);
            AddListString("JMF % Binder", "%", td.Fdata[90],ref l, "0.0");
            AddListString("Ignition % Binder", "%", td.Fdata[79], ref l, "0.0");
            AddListString("Sample Number", td.Sdata[6], ref l);
            AddListString("JMF Pba", td.Fdata[86].ToString("0.0#"), ref l);
            AddListString("Average Gmb", td.Fdata[42].ToString("0.000"), ref l);
            AddListString("% Gmm @ Nini",    td.Fdata[38].ToString("0.0"), ref l);
            AddListString("Mix Type", td.Sdata[7], ref l);
            AddListString("JMF Gse", td.Fdata[87].ToString("0.000"), ref l);
            AddListString("Calculated Gse:", td.Fdata[34].ToString("0.000"), ref l);
            AddListString("VMA", td.Fdata[36].ToString("0.0"), ref l);
            AddListString("Plant Location", td.Sdata[3], ref l);
            AddListString("JMF Gsb", td.Fdata[88].ToString("0.000"), ref l);
            AddListString("Corrected Gsb", td.Fdata[35].ToString("0.000"), ref l);
            AddListString("VFA", td.Fdata[37].ToString("0.0"), ref l);
            AddListString("Plant Cert. No.", td.Sdata[4], ref l);
            AddListString("MD Gb", td.Fdata[89].ToString("0.00"), ref l);
            // The float overload always adds its pair, with "%" attached without a space.
            AddListString("% Moisture", "%", td.Fdata[40], ref l, "0.00");
            AddListString("P0.076/Pbe Ratio",  td.Fdata[39].ToString("0.0"), ref l);


            double[][] border;
            double[][] padding;
            double[][] _margin;
            XParagraphAlignment[] parAlign;
            int[] span;
            border = DefaultBorders(l, numColumns,out padding, out _margin, out span, out parAlign);
            var widths = getColumnWidths(l, numColumns, span, font, padding, _margin);
            
            // The returned bottom plus 10 becomes the top of both columns below.
            y = DrawTable(ref csv, l, numColumns, span, parAlign, font, -1, y, border, padding, _margin, widths, out double tableX) + 10;

            // MOISTURE



            numColumns = 2;
            // The moisture table starts with a title cell that spans both columns, followed by
            // label/value pairs.
            l.Clear();
            l.Add("Moisture Content");
            AddListString("Moist Mass", "grams", td.Fdata[84],ref l, "0.0");
            AddListString("Dry Mass", "grams", td.Fdata[85],ref l, "0.0");
            AddListString("% Moisture", "%", td.Fdata[40],ref l, "0.00");
            border = DefaultBorders(l, numColumns, out padding, out _margin, out span, out parAlign);
            // The one-cell title moves labels to odd indexes, so alignment is reset: first cell
            // centered, odd cells right, even cells left.
            span[0] = 2;
            AlignmentFirstCellCentered(ref parAlign);
            widths = getColumnWidths(l, numColumns, span, font, padding, _margin);
            // Drawn at x = 20. The returned bottom plus 10 (tableX1) is the next table's top, and
            // the out value (tableX2) is this table's right edge.
            double tableX1 = DrawTable(ref csv, l, numColumns, span, parAlign, font, 20, y, border, padding, _margin, widths, out double tableX2) + 10;
            

            // IGNITION
            double y2 = tableX2;
            // y2 tracks the rightmost edge of the left-column tables; the gradation and hot bin
            // tables start at y2 + 10.
            l.Clear();
            l.Add("Ignition Results");
            AddListString("Basket Mass", "grams", td.Fdata[80],ref l, "0.0");
            AddListString("Basket + Mix Mass", "grams", td.Fdata[82], ref l, "0.0");
            AddListString("Furnace Display", "grams", td.Fdata[81], ref l, "0.0");
            // X is the gap between the basket+mix mass Fdata[82] and the furnace display
            // Fdata[81]. 1850.0 and 1843.0 give 7.0, so the answer is NO.
            float X = Math.Abs(td.Fdata[82] - td.Fdata[81]);
            AddListString("Within 5 Grams?", X > 5 ? "NO" : "YES", ref l);
            // The masses before and after ignition deduct the basket mass Fdata[80].
            AddListString("Mass Before Ignition", "grams", td.Fdata[82] - td.Fdata[80], ref l, "0.0");
            AddListString("Mass After Ignition", "grams", td.Fdata[83] - td.Fdata[80], ref l, "0.0");
            AddListString("% Binder",  "%", td.Fdata[79], ref l, "0.0");
            // Only the flagged cells below get a brush set.
            XBrush[] foreColor1 = new XBrush[l.Count];
            XFontStyleEx[] FontStyle = new XFontStyleEx[l.Count];
            for (int i =0; i <l.Count; i++)
                FontStyle[i] = XFontStyleEx.Regular;
            // Indexes 4, 6 and 8 are the values of Basket + Mix Mass, Furnace Display and Within 5
            // Grams, counted after the title cell.
            if (X>5)
            {
                foreColor1[4]= foreColor1[6] = foreColor1[8] = XBrushes.Red;
                FontStyle[4] = FontStyle[6] = FontStyle[8] = XFontStyleEx.Bold;
            }
                

            border = DefaultBorders(l, numColumns, out padding, out _margin, out span, out parAlign);
            span[0] = 2;
            AlignmentFirstCellCentered(ref parAlign);
            widths = getColumnWidths(l, numColumns, span, font, padding, _margin);
            // Stacked below the moisture table at x = 20; its bottom becomes the Gmm table's top.
            double tableX3 = DrawTable(ref csv, l, numColumns, span, parAlign, font, 20, tableX1, border, padding, _margin, widths, out double y2b, foreColor1, FontStyle) + 10;
            if (y2b>y2)
                y2 = y2b;

            // Gmm
            l.Clear();
            // Container masses Fdata[0] to Fdata[3] and the Gmm value Fdata[41], which the VTM
            // column below also uses.
            l.Add("Rice Test - Gmm");
            AddListString("Container Mass", "grams", td.Fdata[0],ref l, "0.0");
            AddListString("Container + Mix", "grams", td.Fdata[1], ref l, "0.0");
            AddListString("Container + Mix in Water", "grams", td.Fdata[2], ref l, "0.0");
            AddListString("Container in Water", "grams", td.Fdata[3], ref l, "0.0");
            AddListString("Gmm", td.Fdata[41].ToString("0.000"), ref l);

            border = DefaultBorders(l, numColumns, out padding, out _margin, out span, out parAlign);
            span[0] = 2;
            AlignmentFirstCellCentered(ref parAlign);
            widths = getColumnWidths(l, numColumns, span, font, padding, _margin);
            double tableX4 = DrawTable(ref csv, l, numColumns, span, parAlign, font, 20, tableX3, border, padding, _margin, widths, out double y3b) + 10;
            if (y3b>y2)
                y2 = y3b;


            l.Clear();
            // Three columns: a title spanning all of them, a header row, and one row per specimen.
            numColumns = 3;
            l.Add("Gyratory Compacted Test Data");
            AddListString("Specimen", "Height @Nini", ref l);
            l.Add("Height @Ndes");

            // Each of three specimens owns six Fdata slots from 62 + 6i. Offsets 0 and 1 hold the
            // heights at Nini and Ndes, and offsets 2 to 4 feed the Gmb table. Names come from
            // Sdata[35 + i].
            for (int i =0; i < 3; i++)
            {
                int j = i*6;
                l.Add(td.Sdata[35 + i]);
                l.Add(td.Fdata[62+j].ToString("0.0"));
                l.Add(td.Fdata[63+j].ToString("0.0"));
            }


            border = DefaultBorders(l, numColumns, out padding, out _margin, out span, out parAlign);
            span[0] = 3;
            widths = getColumnWidths(l, numColumns, span, font, padding, _margin);
            // Every cell of this table is centered, replacing the alternating alignment from
            // DefaultBorders.
            Array.Fill<XParagraphAlignment>(parAlign ,XParagraphAlignment.Center);
            double tableX5 = DrawTable(ref csv, l, numColumns, span, parAlign, font, 20, tableX4, border, padding, _margin, widths, out double y5b) + 10;

            if (y5b > y2)
                 y2 = y5b;

            l.Clear();
            numColumns = 4;

            float[] f2 = new float[3];
            float[] f3 = new float[3];

            l.Add("Gmb Test Data");
            AddListString("Specimen", "Gmb", ref l);
            l.Add("Cor. Gmb");
            l.Add("VTM @Ndes");
            for (int i = 0; i < 3; i++)
            {
                int j = i * 6;
                float F1;
                l.Add(td.Sdata[35 + i]);
                // Gmb is Fdata[64 + j] / (Fdata[65 + j] − Fdata[66 + j]), so 4800.0 / (4820.0 −
                // 2820.0) gives 2.400. A zero divisor gives 0.
                F1 = (td.Fdata[65 + j] - td.Fdata[66 + j]) == 0 ? 0 : ((td.Fdata[64 + j]) / (td.Fdata[65 + j] - td.Fdata[66 + j]));
                l.Add(F1.ToString("0.000"));
                float G1 = td.Fdata[62 + j];
                float H1 = td.Fdata[63 + j];
                float I1 = td.Fdata[64 + j];
                float J1 = td.Fdata[65 + j];
                float K1 = td.Fdata[66 + j];
                // The corrected Gmb reduces to Gmb × Fdata[63 + j] / Fdata[62 + j], so Gmb 2.400
                // with 120.0 and 115.0 gives 2.300. A zero divisor gives 0.
                G1 = (J1 - K1) * G1;
                F1 = (G1 == 0) ? 0 : H1 * I1 / G1;
                f2[i] = F1;
                l.Add(f2[i].ToString("0.000"));
                F1 = td.Fdata[64 + j];
                  G1 = td.Fdata[65 + j];
                 H1 = td.Fdata[66 + j];
                G1 -= H1;
                // VTM is (Gmm − Gmb) / Gmm × 100, with Gmm from Fdata[41], so 2.500 and 2.400 give
                // 4.0. A zero Gmm or zero divisor gives 0.
                if (td.Fdata[41] == 0)
                    f3[i] = 0;
                else
                    f3[i] = ((G1 == 0) || (td.Fdata[41] == 0)) ? 0 : ((td.Fdata[41] - (F1 / G1)) / td.Fdata[41]) * 100;
                l.Add(f3[i].ToString("0.0"));
            }
            // The average Gmb comes from the stored Fdata[42]. The corrected Gmb and VTM averages
            // are means of the three computed values, zeros included.
            l.Add("Averages");
            l.Add(td.Fdata[42].ToString("0.000"));
            l.Add(f2.Average().ToString("0.000"));            
            l.Add(f3.Average().ToString("0.0"));

            border = DefaultBorders(l, numColumns, out padding, out _margin, out span, out parAlign);

            span[0] = numColumns;
            widths = getColumnWidths(l, numColumns, span, font, padding, _margin);
            Array.Fill<XParagraphAlignment>(parAlign, XParagraphAlignment.Center);
            // Only the right edge is used from this table; its bottom is discarded.
            DrawTable(ref csv, l, numColumns, span, parAlign, font, 20, tableX5, border, padding, _margin, widths, out double tableX6);
            if (tableX6 > y2)
                y2 = tableX6;

            XFont SmallerFont = new("Calibri", 8);
            l.Clear();
            numColumns = 8;
            // Gradation grid of eight columns: title, header row, one row per sieve, pan row,
            // optional total row, and a last row of wash, loss and constant values.
            l.Add("Gradation Data");
            AddListString("Sieve", "Mass Retained", ref l);
            AddListString("% Retained", "% Pass", ref l);
            AddListString("Cor. Factor", "Cor. Pass", ref l);
            AddListString("JMF", "Pass-JMF", ref l);
            decimal cm = 0;
            decimal cmfp = 0;
            decimal tp = 100m;
            // In this report, cumulative mode is read from Idata[7].
            bool IsCumulative = td.Idata[7] != 0;
            for (int i=0; i < u.Svmm.Length; i++)
            {
                // A negative Fdata[i + 4] leaves that sieve out of the grid.
                if (td.Fdata[i+4]>=0)
                {
                    decimal totalMass = (decimal)td.Fdata[i + 4];
                    cm += totalMass;
                    // Percent retained is mass / Fdata[59] × 100, rounded to one decimal, so 300.0
                    // g of 2000.0 g gives 15.0%. A zero Fdata[59] gives 0.
                    decimal _p = td.Fdata[59] == 0 ? 0 : td.Fdata[59] == 0 ? 0 : decimal.Round(totalMass / (decimal)td.Fdata[59] * 100, 1, MidpointRounding.AwayFromZero);
                    cmfp += _p;
                    // Passing follows the same two modes as the other sieve tables: individual
                    // 15.0% then 10.0% give 85.0 then 75.0, while in cumulative mode tp stays 100.
                    decimal tpOld = tp - _p;
                    tp = IsCumulative ? 100 : tpOld;

                    // Corrected passing adds the correction factor Fdata[92 + i].
                    decimal actual = tpOld + (decimal)td.Fdata[ 92 + i];

                    l.Add(u.GetSieveStr(i));
                    l.Add(u.Rf(totalMass,1) + " g");
                    l.Add(u.Rf(_p, 1) + "%");
                    l.Add(u.Rf(tpOld, 1) +"%");
                    l.Add(u.Rf((decimal)td.Fdata[92 + i], 1) + "%");
                    int Sigdigs = (i + 4 == 31) ? 1 : 0;
                    l.Add(u.Rf(actual, Sigdigs) + "%");
                    // Pass-JMF is corrected passing minus the JMF value Fdata[122 + i], so 75.3
                    // against 74.0 gives 1.3. A negative JMF value leaves both cells blank.
                    decimal _pass = actual - (decimal)(td.Fdata[122 + i] < 0 ? 0 : td.Fdata[122 + i]);
                    if (td.Fdata[122 + i]<0)
                    {
                        l.Add("");
                        l.Add("");
                    }
                    else
                    {
                        l.Add(td.Fdata[122 + i].ToString() + "%");
                        l.Add(u.Rf(_pass, 2));
                    }
        
                }
            }
            // The pan mass Fdata[33] joins the running total cm used by the Total row.
            decimal lm = (decimal)td.Fdata[33];
            cm += lm;
            decimal _pa = td.Fdata[59] == 0 ? 0 : td.Fdata[59] == 0 ? 0 : lm / (decimal)td.Fdata[59] * 100;
            cmfp += _pa;
            decimal tpOld2 = tp - _pa;

            decimal actual2 = tpOld2 + (decimal)td.Fdata[ 121];
            // Pan row: label, mass, and six blank cells to fill the grid.
            l.Add("Pan");
            l.Add(u.Rf(lm,1)+" g");
            l.Add("");
            l.Add("");
            l.Add("");
            l.Add("");
            l.Add("");
            l.Add("");
            // The Total row appears only for individual input; cm is the sum of the sieve masses
            // and the pan.
            if (!IsCumulative)
            {
                l.Add("Total");
                l.Add(u.Rf(cm,1)+" g");
                l.Add("");
                l.Add("");
                l.Add("");
                l.Add("");
                l.Add("");
                l.Add("");
            }

            // The last row holds three pairs; its final value cell is later given a span of two.
            AddListString("Dry Weight After Wash", "g", td.Fdata[91],ref l,"0.0");
            // % Loss is |Fdata[91] − Fdata[43]| / Fdata[91] × 100, rounded to two decimals, so
            // 1500.0 and 1497.0 give 0.20. A zero Fdata[91] gives 0.
            decimal K = td.Fdata[91] == 0 ? 0 : ((decimal)td.Fdata[91] - (decimal)td.Fdata[43]) / (decimal)td.Fdata[91] * 100;
            K = decimal.Round(decimal.Abs(K), 2, MidpointRounding.AwayFromZero);
            AddListString("% Loss", K.ToString("0.00") + "%", ref l);
            // G adds the mass after ignition (Fdata[83] − Fdata[80]) to Fdata[43] and subtracts
            // Fdata[91], and the constant is 100 / G. With 1400.0, 1497.0 and 1500.0, G is 1397.0
            // and the constant prints 0.071582. A zero G gives 0.
            float G = (td.Fdata[83]-td.Fdata[80])+td.Fdata[43]-td.Fdata[91];

            float G2 = G == 0 ? 0 : 100 / G;
            AddListString("Constant", G2.ToString("0.0######"), ref l);

            int DS = 8;


            border = DefaultBorders(l, DS, out padding, out _margin, out span, out parAlign);
            // The last row has six cells. Counting back from it, indexes Length − DS + 1 down to
            // Length − DS − 4 are the six blank cells of the row before it. The same offsets less
            // another DS reach the Pan row when a Total row follows it.
            if (!IsCumulative)
            {
                border[border.Length - DS + 1] = new double[] { 1, 0, 0, 0 };
                border[border.Length - DS * 2 + 1] = new double[] { 1, 0, 1, 0 };



                // Individual input: the Pan row's blank cells keep only border entry 2, and the
                // first of them also keeps entry 0.
                border[border.Length - DS * 2 + 1] = new double[] { 0, 0, 1, 0 };
                border[border.Length - DS * 2] = new double[] { 0, 0, 1, 0 };
                border[border.Length - DS * 2- 1] = new double[] { 0, 0, 1, 0 };
                border[border.Length - DS * 2 - 2] = new double[] { 0, 0, 1, 0 };
                border[border.Length - DS * 2 - 3] = new double[] { 0, 0, 1, 0 };
                border[border.Length - DS * 2 - 4] = new double[] { 1, 0, 1, 0 };

                // The Total row's blank cells get no border entries, except entry 0 on the first.
                border[border.Length - DS + 1] = new double[] { 0, 0, 0, 0 };
                border[border.Length - DS  ] = new double[] { 0, 0, 0, 0 };
                border[border.Length - DS - 1] = new double[] { 0, 0, 0, 0 };
                border[border.Length - DS - 2] = new double[] { 0, 0, 0, 0 };
                border[border.Length - DS - 3] = new double[] { 0, 0, 0, 0 };
                border[border.Length - DS - 4] = new double[] { 1, 0, 0, 0 };
            }
            else
            {
                // Cumulative input: the Pan row comes just before the last row, and its blank
                // cells keep entry 2, with entry 0 also on the first.
                border[border.Length - DS + 1] = new double[] { 0, 0, 1, 0 };
                border[border.Length - DS  ] = new double[] { 0, 0, 1, 0 };
                border[border.Length - DS - 1] = new double[] { 0, 0, 1, 0 };
                border[border.Length - DS - 2] = new double[] { 0, 0, 1, 0 };
                border[border.Length - DS - 3] = new double[] { 0, 0, 1, 0 };
                border[border.Length - DS - 4] = new double[] { 1, 0, 1, 0 };
            }

            // The title spans the whole grid.
            span[0] = 8;

            // After the one-cell title, index % DS == 1 marks the first column of each row, so
            // sieve labels and the other first-column labels are right-aligned.
            AlignmentColumnRight(ref parAlign, DS);
            // The Constant value spans two columns.
            span[l.Count - 1] = 2;
            widths = getColumnWidths(l, DS, span, SmallerFont, padding, _margin);
            XBrush[] foreColor = new XBrush[l.Count];
            XFontStyleEx[] fs = new XFontStyleEx[l.Count];
            Array.Fill<XFontStyleEx>(fs, XFontStyleEx.Regular);
            // A loss above 0.2 turns the % Loss label and value red and bold, at indexes Count − 4
            // and Count − 3.
            if (K > 0.2M)
            {
                foreColor[l.Count - 3]=foreColor[l.Count - 4] = XBrushes.Red;
                fs[l.Count - 3]= fs[l.Count - 4] = XFontStyleEx.Bold; 
            }
            parAlign[l.Count - 1] = XParagraphAlignment.Left;
            // Drawn in the right column: x is y2 + 10, and the top is the same y as the moisture
            // table.
            double tableX7 = DrawTable(ref csv, l, DS, span, parAlign, SmallerFont, y2 + 10, y, border, padding, _margin, widths, out double tableX8, foreColor, fs);

            // Warning text goes below the gradation table at x = y2 + 165, and tableX7 then tracks
            // its bottom less 4.
            if (K>0.2M)
            {
                double rr = y2 + 165;
               tableX7 = DrawString("%Loss is > 0.2%", ref rr, tableX7, 12, XFontStyleEx.Bold,XBrushes.Red) - 4;
            }
            tableX7 += 10;
            l.Clear();
            numColumns = 6;
            // Six columns: a header of "Hot Bin Weights" and #1 to #5, then rows for the batch
            // plant Sdata[17..21], cold feed Sdata[22..26] and percentages Sdata[27..31].
            AddListString("Hot Bin Weights", "#1", ref l);
            AddListString("#2", "#3", ref l);
            AddListString("#4", "#5", ref l);
            l.Add("Batch Plant");
            for (int i = 0; i < 5; i++)
            {
                l.Add(td.Sdata[17 + i]);
            }
            l.Add("Cold Feed (materials)");
            for (int i = 0; i < 5; i++)
            {
                l.Add(td.Sdata[22 + i]);
            }
            l.Add("Percentages");
            for (int i = 0; i < 5; i++)
            {
                l.Add(td.Sdata[27 + i]);
            }

            
            border = DefaultBorders(l, numColumns, out padding, out _margin, out span, out parAlign);
            AlignmentFirstCellCentered(ref parAlign);
            widths = getColumnWidths(l, numColumns, span, font, padding, _margin);
            // Drawn below the gradation table and any warning, in the right column; its extent is
            // not used further.
            DrawTable(ref csv, l, numColumns, span, parAlign, font, y2+10, tableX7, border, padding, _margin, widths, out double tableX9);

            // Signature note at fixed positions: three 8 pt italic lines from y 690 at x 20, 47
            // and 46. Each line starts one point above the previous line's bottom.
            double y3 = 20;
            double y4 = 690;
            y4 = DrawString("*NOTE: BY PROVIDING THIS DATA UNDER MY SIGNATURE AND/OR HICAMS CERTIFICATION NUMBER, I ", ref y3, y4, 8, XFontStyleEx.Italic, XBrushes.Black) - 1;
            y3 = 47;
            y4 = DrawString("ATTEST TO THE ACCURACY AND VALIDITY OF THE TEST DATA CONTAINED ON THIS FORM AND CERTIFY", ref y3, y4, 8, XFontStyleEx.Italic, XBrushes.Black) - 1;
            y3 = 46;
            DrawString("THAT NO DELIBERATE MISREPRESENTATION OF TEST RESULTS, IN ANY MANNER, HAS OCCURRED", ref y3, y4, 8, XFontStyleEx.Italic, XBrushes.Black);

            // Returns the y below the top grid, not the bottom of the two columns.
            return y;
        }

        /// <summary>
        /// Centers every cell except those at index % numColumns == 1, which are right-aligned.
        /// With a one-cell title at index 0, these are the first column of each row.
        /// </summary>
        private static void AlignmentColumnRight(ref XParagraphAlignment[] parAlign, int numColumns)
        {
            parAlign[0] = XParagraphAlignment.Center;
            for (int i = 1;  i < parAlign.Length; i++)
            {
                if (i % numColumns == 1)
                    parAlign[i] = XParagraphAlignment.Right;
                else
                    parAlign[i] = XParagraphAlignment.Center;
            }


        }

        /// <summary>
        /// For two-column tables headed by one spanning title: index 0 centered, odd indexes
        /// (labels) right, even indexes (values) left.
        /// </summary>
        private static void AlignmentFirstCellCentered(ref XParagraphAlignment[] parAlign)
        {
            parAlign[0] = XParagraphAlignment.Center;
            for (int i = 1; i < parAlign.Length; i++)
            {
                if ((i&1)==1)
                {
                    parAlign[i] = XParagraphAlignment.Right;
                }
                else
                {
                    parAlign[i] = XParagraphAlignment.Left;
                }
            }
        }

        /// <summary>
        /// Creates fresh per-cell arrays for l: alternating right/left alignment by index, padding
        /// 5, 5, 1, 1, zero margins, span 1, and border entries 0 to 2 on. Entry 3 is on only for
        /// the last numColumns cells.
        /// </summary>
        private static double[][] DefaultBorders(List<string> l, int numColumns, out double[][] padding, out double[][] margin, out int[] span, out XParagraphAlignment[] parAlign)
        {
            double[][] border;
            border = new double[l.Count][];
            padding = new double[l.Count][];
            margin = new double[l.Count][];
            span = new int[l.Count];
            parAlign = new XParagraphAlignment[l.Count];
            for (int i = 0; i < l.Count; i++)
            {
                parAlign[i] = (i&1)==0?XParagraphAlignment.Right:XParagraphAlignment.Left;
                double B = (i < l.Count - numColumns) ? 0 : 1;
                if (i % numColumns == 0)
                {
                    border[i] = new double[] { 1, 1, 1, B };
                }
                else
                {
                    border[i] = new double[] { 1, 1, 1, B };
                }
                padding[i] = new double[] { 5, 5, 1, 1 };
                margin[i] = new double[] { 0, 0, 0, 0 };
                span[i] = 1;
            }
            return border;
        }
        /// <summary>
        /// Style arrays for fully centered tables. Every cell gets padding 3, 3, 1, 1, the last
        /// cell of each row gets border entry 1, and the last numColumns cells get all entries. The
        /// inner loop advances i itself, so numCells must be a multiple of numColumns or indexing
        /// runs past the arrays.
        /// </summary>
        private static void GetCellValues(int numColumns, int numCells, out XParagraphAlignment[] parAlign, out double[][] border, out double[][] padding, out double[][] margin)
        {
            parAlign = new XParagraphAlignment[numCells];
            border = new double[numCells][];
            padding = new double[numCells][];
            margin = new double[numCells][];
            for (int i = 0; i < numCells; i++)
            {
                for (int j = 0; j < numColumns-1; j++)
                {
                    parAlign[i] = XParagraphAlignment.Center;
                    border[i] = new double[] { 1, 0, 1, 0 };
                    padding[i] = new double[] { 3, 3, 1, 1 };
                    margin[i] = new double[] { 0, 0, 0, 0 };
                    i++;
                }
                parAlign[i] = XParagraphAlignment.Center;
                border[i] = new double[] { 1, 1, 1, 0 };
                padding[i] = new double[] { 3, 3, 1, 1 };
                margin[i] = new double[] { 0, 0, 0, 0 };
            }
            for (int j = 0; j < numColumns; j++)
            {
                border[numCells - 1-j] = new double[] { 1, 1, 1, 1 };
            }
        }



        /// <summary>
        /// Dispatches on the test type in Idata[3]; type 0 and any unlisted type fall to the T331
        /// report.
        /// </summary>
        public void CreatePdf(PdfDocument document, TestData td, bool open)
        {
            switch (td.Idata[3])
            {
                case 11: //Sample.MT27:
                        GetT27Pdf(document, td);
                    break;
                case 6: //Sample.MT30:
                        GetT30Pdf(document, td);
                    break;
                case 2:
                        GetT166Pdf(document, td);
                    break;
                case 1: //Sample.MT209:
                        GetT209Pdf(document, td);
                    break;

                case 9: //Sample.MT255:
                        GetT255Pdf(document, td);
                    break;
                case 10: //Sample.MT269:
                        GetT269Pdf(document, td);
                    break;
                case 7: //Sample.MT308:
                        GetT308Pdf(document, td);
                    break;
                case 8: //Sample.MT329:
                        GetT329Pdf(document, td);
                    break;
                case 3: //RICE:
                        GetD2041Pdf(document, td);
                    break;
                case 4: //BULKPARAFFIN:
                        GetD2726Pdf(document, td);
                    break;
                case 5: //BULKVAC:
                        GetD6752Pdf(document, td);
                    break;
                case 12: //Sample.QAQC:
                        GetQAQCPdf(document, td);
                    break;
                default: //Sample.MT331:
                        GetT331Pdf(document, td);
                    break;
            }
            // PageNo advances for the next report's footer, then this page's graphics are
            // disposed.
            PageNo++;
            if (gfx != null)
                gfx.Dispose();
        }



        /// <summary>
        /// Common label/value pairs that open most summary tables. Number of Samples appears only
        /// above 1. Sampled Date appears only for a year after 1980, which excludes a default
        /// DateTime (year 1).
        /// </summary>
        private static List<string> GetCommon(TestData td)
        {
            List<string> l = new List<string>();

            AddListString("Project ID", td.Sdata[2], ref l);
            AddListString("Test Date", td.DtData[0].ToShortDateString(), ref l);
            AddListString("Lab Number", td.Sdata[6], ref l);
            AddListString("Mix type", td.Sdata[7], ref l);
            AddListString("Source", td.Sdata[8], ref l);
            if (td.Idata[6] > 1)
            {
                AddListString("Number of Samples", td.Idata[6].ToString(), ref l);
            }
            AddListString("Sample Number", td.Sdata[9], ref l);
            AddListString("Sample Size", td.Sdata[4], ref l);
            AddListString("Sampled By", td.Sdata[10], ref l);
            if (td.DtData[1].Year > 1980)
            {
                AddListString("Sampled Date", td.DtData[1].ToShortDateString(), ref l);
            }

            return l;
        }

        /// <summary>
        /// Adds label a and the trimmed value b as a pair, unless b is blank or only "%" or "mm".
        /// Both cells are added or neither, so labels stay on even indexes.
        /// </summary>
        private static void AddListString(string a, string b, ref List<string> ls)
        {
            b = b.Trim();
            if (b.Length>0 && !b.Equals("%")  && !b.Equals("mm"))
            {
                ls.Add(a);
                ls.Add(b.Trim());
            }
        }
        /// <summary>
        /// Skips the pair when v is exactly zero; otherwise behaves like the float overload.
        /// </summary>
        private static void AddListStringNo0(string a, string units, float v, ref List<string> ls, string format)
        {
            if (v!=0)
                AddListString(a, units, v, ref ls, format);
        }
        /// <summary>
        /// Always adds the pair. "%" is appended without a space and other units after a space, so
        /// 12.5 with "0.0" and "grams" gives "12.5 grams".
        /// </summary>
        private static void AddListString(string a, string units, float v, ref List<string> ls, string format)
        {
                ls.Add(a);
            if (units == "%")
                ls.Add(v.ToString(format) + "%");
            else
                ls.Add(v.ToString(format) + " " + units);
        }
        /// <summary>
        /// Draws a line len points long at y from x, with the technician name centered over that
        /// span starting at y. The print date is right-aligned 20 points from the page edge at the
        /// same y.
        /// </summary>
        private void DrawTechLine(double x, double y, double len, string tech)
        {
            if (gfx == null)
                return;
            double x2 = x + len;
            gfx.DrawLine(new XPen(XColors.Black, 1), x, y, x2, y);
            XFont font = new XFont("Calibri", 12);
            XSize s = MeasureString(tech.Trim(), font);
            x += ((len - s.Width) / 2);
            XRect rect = new XRect(x, y, s.Width, s.Height);
            XTextFormatter tf = new XTextFormatter(gfx);
            tf.Alignment = XParagraphAlignment.Center;
            tf.DrawString(tech, font, XBrushes.Black, rect, XStringFormats.TopLeft);
            tech = "Print Date: " + DateTime.Now.ToShortDateString();
            s = MeasureString(tech.Trim(), font);
            x = pw - 20 - s.Width;
            rect = new XRect(x, y, s.Width, s.Height);
            tf.DrawString(tech, font, XBrushes.Black, rect, XStringFormats.TopLeft);
        }

        private void AddTech(string savePath,ref List<string> csv, PdfDocument document, string tech)
        {
            if (gfx == null)
                return;
            double x = 20;
            double y = ph - 60;

            // DrawString advances x past the label, so the line starts 5 points after it; y is the
            // label's bottom, and the line sits 5 points above that.
            y = DrawString("Technician:", ref x, y, 16, XFontStyleEx.Regular);
            DrawTechLine(x + 5, y-5, 300, tech);
            // The technician row is appended before SaveCSV, so it is part of the file.
            csv.Add("Technician:," + tech);
            x = 20;
            // Version line at x = 20 in 8 pt, carrying the Rev value from settings.
            DrawString("www.BrimeTo.com   I2 EMMA Version " +DordeVan.Properties.Settings1.Default.Rev + " Copyright © 2025", ref x, ph - 30, 8, XFontStyleEx.Regular);

            // The page counter is right-aligned 20 points from the edge, measured in the same 8 pt
            // font that DrawString uses.
            tech = "Page " + PageNo.ToString() + " of " + TotalPages.ToString();
            XFont font = new("Calibri", 8);
            XSize s = MeasureString(tech, font);
            x = pw - 20 - s.Width;
            DrawString(tech, ref x, ph - 30, 8, XFontStyleEx.Regular);
            SaveCSV(savePath, csv);
        }

        /// <summary>
        /// Writes the rows as UTF-8 lines to csvPath, with its last four characters replaced.
        /// Nothing is written when Path.GetDirectoryName returns null or the path has four
        /// characters or fewer.
        /// </summary>
        private void SaveCSV(string csvPath, List<string> ls)
        {

            string direct = Path.GetDirectoryName(csvPath);

            if (direct != null && csvPath.Length > 4)
            {
                // The last four characters are replaced: "report.abc" becomes "report.csv".
                csvPath = csvPath[0..^4] + ".csv";

                try
                {

            
                    // Writing happens only when u.CreateDirectory returns true. Any exception
                    // shows a message box instead of propagating.
                    if (u.CreateDirectory(direct))
                    {
                    
               
                        File.WriteAllLines(csvPath, ls, Encoding.UTF8);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("Access was denied while saving the CSV file.\n\nClose any applications thay may have it open and try again.\n\nExcel is usually the culprit.", "Unable to save CSV File!");

                }
            }


        }

        /// <summary>
        /// Renders l as a grid of numColumns columns and returns the y below the last row, while
        /// tableX receives the rightmost x reached. It first appends one comma-joined CSV row per
        /// grid row. An x below 0 centers the table, and null span, widths, foreColors or fontStyle
        /// get defaults.
        /// </summary>
        private double DrawTable(ref List<string> csv, List<string> l, int numColumns, int[]? span, XParagraphAlignment[] a, XFont font, double x, double y, double[][] borders, double[][] padding, double[][] margin, XSize[]? widths, out double tableX,XBrush[] foreColors = null, XFontStyleEx[] fontStyle = null)
        {
            tableX = x;
            // Without graphics, nothing is drawn or exported and 0 is returned.
            if (gfx == null)
                return 0;
            if (span == null)
            {
                span = new int[l.Count];
                for (int i = 0; i < l.Count; i++)
                    span[i] = 1;
            }
            int ndx = 0;
            // CSV rows: a spanning cell uses up span slots, so a title spanning all columns forms
            // its own row. A comma follows every cell except the list's last, so "Title" (span 2)
            // then "a", "b", "c", "d" in two columns give "Title,", "a,b," and "c,d".
            while (ndx < l.Count)
            {
                string s = "";
                for (int i = 0; i < numColumns; i++)
                {
                    i += span[ndx] - 1;
                    s += l[ndx++];
                    if (ndx >= l.Count)
                        break;
                    s += ",";
                }
                csv.Add(s);
            }
            XTextFormatter tf = new XTextFormatter(gfx);
            if (foreColors == null)
                foreColors = new XBrush[l.Count];
            int k;
            if (fontStyle == null)
            {
               fontStyle = new XFontStyleEx[l.Count];
                for (k = 0; k < l.Count; k++)
                    fontStyle[k] = XFontStyleEx.Regular;
            }

            // Measured widths. getColumnWidths may also shorten spans that run past the last
            // column, in this same span array.
            if (widths == null)
                widths = getColumnWidths(l, numColumns, span, font,padding, margin);
            int i2;
            // Centering sets x = (page width − sum of column widths) / 2, so widths 100 and 150 on
            // a 600-point page start the table at 175.
            if (x<0)
            {
                x = widths[0].Width;
                for (i2 = 1; i2 < numColumns; i2++)
                    x += widths[i2].Width;
                x = (pw-x)/2;
            }
            int ndx2 = 0;
            // Each row is drawn left to right. A cell's width is the sum of the column widths it
            // spans, its font takes the cell's style, and PDFCell draws it.
            while (ndx2 < l.Count)
            {
                double x2 = x;
                double rHight = 0;
                int k2 = 0;
                while (k2 < numColumns)
                {
                    if (ndx2 >= l.Count)
                        break;
                    double w = 0;
                    for (int i = 0; i < span[ndx2]; i++)
                    {
                        if (i >= widths.Length)
                            break;
                        w += widths[k2 + i].Width;
                    }
                    XFont f = new XFont(font.FontFamily.Name, font.Size, fontStyle[ndx2]);
                    PDFCell c = new PDFCell(x2, y, w, padding[ndx2], margin[ndx2],borders[ndx2], l[ndx2], f, a[ndx2], gfx,foreColors[ndx2]);
                    XRect r = c.DrawCell(out string str);
                    // The next cell starts at the drawn cell's right edge, and the row advances by
                    // its tallest cell.
                    x2 += r.Width;
                    if (r.Height > rHight)
                        rHight = r.Height;
                    k2 += span[ndx2];
                    ndx2++;
                }
                y += rHight;
                if (x2 > tableX)
                    tableX = x2;
            }

            return y;
        }

        private XColor InvertColor(XColor c)
        {
            var hue = c.GetHue();
            hue = (hue + 180) % 360;
            hue = (hue + 180) % 360;
            return HSL2RGB(hue, c.GetSaturation(), c.GetBrightness());
        }


        /// <summary>
        /// HSL to RGB with h, s and l as fractions from 0 to 1: v is the largest channel, m the
        /// smallest, and the sextant of h × 6 picks which channel rises or falls between them. h =
        /// 0, s = 1, l = 0.5 gives v 1, m 0 and pure red (255, 0, 0). An h of 1 or more matches no
        /// case and leaves gray.
        /// </summary>
        public XColor HSL2RGB(double h, double s, double l)
        {

            double r = l;     // default to gray
            double g = l;
            double b = l;
            // v is l × (1 + s) up to l = 0.5, and l + s − l × s above that. A v of 0 keeps the
            // gray defaults.
            double v = (l <= 0.5) ? (l * (1.0 + s)) : (l + s - l * s);
            if (v > 0)
            {
                double m;
                double sv;
                int sextant;
                double fract;
                double vsf;
                double mid1;
                double mid2;
                m = l + l - v;
                sv = (v - m) / v;
                h *= 6.0;
                sextant = (int)h;
                fract = h - sextant;
                vsf = v * sv * fract;
                mid1 = m + vsf;
                mid2 = v - vsf;
                switch (sextant)
                {
                    case 0:
                        r = v;
                        g = mid1;
                        b = m;
                        break;
                    case 1:
                        r = mid2;
                        g = v;
                        b = m;
                        break;
                    case 2:
                        r = m;
                        g = v;
                        b = mid1;
                        break;
                    case 3:
                        r = m;
                        g = mid2;
                        b = v;
                        break;
                    case 4:
                        r = mid1;
                        g = m;
                        b = v;
                        break;
                    case 5:
                        r = v;
                        g = m;
                        b = mid2;
                        break;
                }
            }
            // Channels are scaled to 0–255; Convert.ToByte rounds to the nearest integer and
            // throws outside that range.
            return XColor.FromArgb(Convert.ToByte(r * 255.0f), Convert.ToByte(g * 255.0f), Convert.ToByte(b * 255.0f));
        }

        /// <summary>
        /// Per-column width and height: the widest and tallest cell text, plus padding and margin
        /// entries 0–1 for width and 2–3 for height. A spanning cell's width is split evenly over
        /// its columns, so 210 points over span 2 asks 105 of each.
        /// </summary>
        private XSize[] getColumnWidths(List<string> l, int numColumns, int[] span, XFont font, double[][] padding, double[][] margin)
        {
            XSize[] widths = new XSize[numColumns];
            for (int i=0; i <numColumns;i++)
            {
                widths[i] = new XSize(0, 0);
            }
            int ndx = 0;
            while (ndx < l.Count)
            {
                for (int i = 0; i< numColumns; i++)
                {
                    if (ndx >= l.Count)
                        break;
                    XSize size = MeasureString(l[ndx],font);
                    size.Height += padding[ndx][2] + padding[ndx][3] + margin[ndx][2] + margin[ndx][3];
                    size.Width += padding[ndx][0] + padding[ndx][1] + margin[ndx][0] + margin[ndx][1];
                    if (span[ndx]>1)
                    {
                        double xw = size.Width / span[ndx];
                        // A span running past the last column is cut to fit, and the cut is
                        // written back into the caller's span array.
                        if (span[ndx]+i>numColumns)
                        {
                            span[ndx] = numColumns-i;
                        }
                        for (int j = 0; j < span[ndx]; j++)
                        {
                            if (xw > widths[j + i].Width)
                            {
                                widths[j + i].Width = xw;
                                widths[j + i].Height = size.Height;
                            }
                        }
                    }
                    else
                    {
                        if (size.Width > widths[i].Width)
                            widths[i].Width = size.Width;
                        if (size.Height > widths[i].Height)
                            widths[i].Height = size.Height;
                    }
                    // Skips the columns a spanning cell covers before moving on to the next cell.
                    i += span[ndx]-1;
                    ndx++;
                }
            }
            return widths;
        }

        /// <summary>
        /// Text size from gfx.MeasureString, or an empty size while no page graphics exist.
        /// </summary>
        private XSize MeasureString(string s, XFont font)
        {
            if (gfx == null)
                return new XSize(0, 0);
            XSize size = gfx.MeasureString(s, font);
            double lh = font.GetHeight();
            int ls = font.FontFamily.GetLineSpacing(font.Style);
            int ca = font.FontFamily.GetCellAscent(font.Style);
            int cd = font.FontFamily.GetCellDescent(font.Style);
            int il = ls - ca - cd;
            double eh = lh * ca / ls;
            double ecd = lh * cd / ls;
            double ei = lh * il / ls;
            return size;
        }
        /// <summary>
        /// Draws the logo from u.GetLogoPath at 150 × 75 points, centered horizontally 1.5 cm from
        /// the top, and returns its bottom y.
        /// </summary>
        private double DrawLogoCenterPage200w100h()
        {
            string imagepath = u.GetLogoPath();
            double pageWidth = pw.Point;
            double x = (pageWidth - 150) / 2;
            double y = XUnit.FromCentimeter(1.5).Point; 
            DrawImage(imagepath, x, y, 150, 75);
            return y + 75;
        }

        /// <summary>
        /// Loads the image file on each call and draws it scaled to the given box; nothing happens
        /// without graphics.
        /// </summary>
        private void DrawImage(string jpegSamplePath, double x, double y, double width, double height)
        {
            if (gfx == null)
                return;
            XImage image = XImage.FromFile(jpegSamplePath);
            gfx.DrawImage(image, x, y, width, height);
        }

        /// <summary>
        /// Returns the measured size of the widest trimmed line, including that line's height,
        /// which the callers multiply by the line count.
        /// </summary>
        private XSize GetMaxWidth(XFont font, string[] sa)
        {
            XSize size = XSize.Empty;
            foreach (string s in sa)
            {
                XSize x = MeasureString(s.Trim(), font);

                if (x.Width > size.Width)
                    size = x;
            }
            return size;
        }

        /// <summary>
        /// Draws the customer lines as one block whose right edge sits 30 points in from pageWidth,
        /// 1.5 cm from the top, and adds each line as a CSV row. Returns the block's bottom, or 0
        /// with no lines or no graphics.
        /// </summary>
        private double DrawCuInfo(ref List<string> CSV, string s, XFont font, double pageWidth)
        {
            // Splitting drops empty lines, so the block height counts only lines with text.
            string[] sa = s.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (gfx == null || sa.Length == 0)
                return 0;
            XSize size = GetMaxWidth(font, sa);
            foreach (string x in sa)
            {
                CSV.Add(x);
            }

            XTextFormatter tf = new XTextFormatter(gfx);
            XRect rect = new XRect(pageWidth - 30 - size.Width, XUnit.FromCentimeter(1.5).Point, size.Width, size.Height * sa.Length);
            tf.DrawString(s, font, XBrushes.Black, rect, XStringFormats.TopLeft);
            return size.Height * sa.Length + XUnit.FromCentimeter(1.5).Point;
        }


        /// <summary>
        /// Same as DrawCuInfo, but placed 30 points from the left edge and not exported to the CSV.
        /// </summary>
        private double DrawCoInfo(string s, XFont font)
        {
            string[] sa = s.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (gfx == null || sa.Length == 0)
                return 0;
            XSize size = GetMaxWidth(font, sa);

            XTextFormatter tf = new XTextFormatter(gfx);
            XRect rect = new XRect(30, XUnit.FromCentimeter(1.5).Point, size.Width, size.Height * sa.Length);
            tf.DrawString(s, font, XBrushes.Black, rect, XStringFormats.TopLeft);
            return size.Height * sa.Length + XUnit.FromCentimeter(1.5).Point;
        }

        /// <summary>
        /// Draws s centered across the full page width at y and returns y plus the text height, or
        /// 0 without graphics.
        /// </summary>
        private double DrawStringCentered(string s, double y, double size, XFontStyleEx style)
        {
            if (gfx == null)
                return 0;
            XFont font = new XFont("Calibri", size, style);
            XSize xSize = MeasureString(s.Trim(), font);
            XRect r = new XRect(0, y, pw, xSize.Height);
            XTextFormatter tf = new XTextFormatter(gfx);
            tf.Alignment = XParagraphAlignment.Center;
            tf.DrawString(s, font, XBrushes.Black, r, XStringFormats.TopLeft);
            return y + xSize.Height;
        }

        /// <summary>
        /// Draws s with its top-left at (x, y), advances x by the text width, and returns y plus
        /// the text height. An x of -1 right-aligns the text 20 points from the page edge, and a
        /// null foreColor draws in black.
        /// </summary>
        private double DrawString(string s, ref double x, double y, double size, XFontStyleEx style, XBrush foreColor=null)
        {
            if (gfx == null)
                return 0; ;
            XFont font = new("Calibri", size, style);
            XSize xSize = MeasureString(s.Trim(), font);
            if (x == -1)
                x = pw - (double)xSize.Width - 20;
            XRect r = new(x, y, xSize.Width, xSize.Height);
            XTextFormatter tf = new XTextFormatter(gfx);
            tf.Alignment = XParagraphAlignment.Center;
            XBrush fore = (foreColor == null) ? XBrushes.Black : foreColor;
            tf.DrawString(s, font, fore, r, XStringFormats.TopLeft);
            x += xSize.Width;
             return y + xSize.Height;
        }


        /// <summary>
        /// Writes a translucent red text line repeatedly across every page of the document, using a
        /// separate XGraphics per page. The lines step down by the font height plus 10 points, from
        /// 50 points until past the page height.
        /// </summary>
        public void DrawWaterMark(PdfDocument document)
        {
            string wmText = document.Pages.Count.ToString();
            XFont font = new XFont("Calibri", 60, XFontStyleEx.BoldItalic);
            string watermark = "Sample Sample Sample";
            XSize size = MeasureString(watermark, font);
            // Start with version 1.4
            if (document.Version < 14)
                document.Version = 14;

            // An alpha of 60 out of 255 gives the transparency, which PDF supports from version
            // 1.4, the version set above.
            XBrush brush = new XSolidBrush(XColor.FromArgb(60, 255, 0, 0));

            for (int i = 0; i < document.Pages.Count; i++)
            {
                PdfPage page = document.Pages[i];
                using (XGraphics gfx = XGraphics.FromPdfPage(page))
                {
                    double iii = 0;
                    while (iii < page.Height.Point)
                    {
                        XRect rect = new(0, 50 + iii, page.Width.Point, font.Height);
                        gfx.DrawString(watermark, font, brush, rect, XStringFormats.Center);
                        iii += font.Height + 10;
                    }
                }
            }
    }

    }
}
