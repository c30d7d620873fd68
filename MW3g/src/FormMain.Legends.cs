using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using ControlLib;

namespace MW3g
{
    /// <summary>
    /// The legends (printed key labels): the Labels tab, print preview and print, pre-cut sheets,
    /// import, export and clear.
    /// </summary>
    public partial class FormMain : Form
    {
        #region Legends

        /// <summary>
        /// The legends of the device shown: the named key sizes (millimetres, entry 0 the size of
        /// a key without a legend, turned with the picture), then the legends of the script's own
        /// legend file.
        /// </summary>
        private void LoadLegends()
        {
            keynames = new List<string> { "Standard Single", "Standard Wide", "Standard Tall", "Standard Quad" };
            keywidths = new List<string> { "14", "33", "14", "33" };
            keyheights = new List<string> { "13", "13", "32", "32" };
            if ((xd.RotationDegree / 90) % 2 != 0)
            {
                List<string> tmp = keyheights;
                keyheights = keywidths;
                keywidths = tmp;
            }
            ClearOutLegends(-1);
            FillDefaultLegendLines(-1);
            ReadLegendFile("");
            IMFull.Invalidate();
        }

        /// <summary>
        /// Writes the legends in the form ReadLegendFile reads, one line "&lt;key&gt;_&lt;Variable&gt;=&lt;value&gt;"
        /// per value of each key that has a legend. Passing "" writes the script's own legend file.
        /// </summary>
        private void WriteLegendFile(string filename)
        {
            if (xd == null || panellabels == null)
                return;
            string file = filename;
            if (file == "")
                file = LegendFilePath(xd.ScriptPath);

            PANEL_LABELS pl = panellabels[0];
            using (StreamWriter writer = new StreamWriter(file))
            {
                for (int k = 0; k < pl.labelexisits.Length; k++)
                {
                    if (!pl.labelexisits[k])
                        continue;
                    writer.WriteLine(k + "_ButtonName=" + pl.buttonname[k]);
                    for (int i = 0; i < 3; i++)
                    {
                        string prefix = k + "_Text" + (i + 1);
                        Font font = pl.fonts[i, k];
                        writer.WriteLine(prefix + "Text=" + pl.lines[i, k]);
                        writer.WriteLine(prefix + "Color=" + ColorToRGB(pl.textcolors[i, k]));
                        writer.WriteLine(prefix + "Align=" + (int)pl.alignments[i, k]);
                        writer.WriteLine(prefix + "Font=" + font.Name + "," + font.SizeInPoints.ToString(CultureInfo.InvariantCulture) + "," + (int)font.Style);
                    }
                    writer.WriteLine(k + "_NumLines=" + pl.numlines[k]);
                    writer.WriteLine(k + "_BorderColor=" + ColorToRGB(pl.bordercolor[k]));
                    writer.WriteLine(k + "_BkgColor=" + ColorToRGB(pl.bkgcolor[k]));
                    writer.WriteLine(k + "_BorderWidth=" + pl.penwidth[k]);
                    writer.WriteLine(k + "_ImagePath=" + pl.imagepath[k]);
                    writer.WriteLine(k + "_Square=" + pl.square[k]);
                    writer.WriteLine(k + "_Stretch=" + pl.stretch[k]);
                    writer.WriteLine(k + "_KeyWidth=" + Convert.ToInt32(pl.keywidth[k]));
                    writer.WriteLine(k + "_KeyHeight=" + Convert.ToInt32(pl.keyheight[k]));
                    writer.WriteLine(k + "_KeyName=" + pl.keyname[k]);
                    writer.WriteLine(k + "_Coverage=" + pl.coverage[k]);
                    writer.WriteLine(k + "_ApplyImage=" + pl.applyimage[k]);
                }
            }
        }

        /// <summary>
        /// The colour as ColorFromRGB reads it: "r,b,g", and "" for a transparent one.
        /// </summary>
        private static string ColorToRGB(Color color)
        {
            if (color.A == 0)
                return "";
            return color.R + "," + color.B + "," + color.G;
        }

        /// <summary>
        /// Renders the legend in the single slot of currentpanellabel, which Doc_PrintPage fills
        /// with the key it prints.
        /// </summary>
        public Bitmap PrintKey()
        {
            return LegendBitmap(currentpanellabel[0], 0);
        }

        /// <summary>
        /// The legend of key k at 300 dpi on the key's size (keywidth x keyheight mm): its
        /// background, its image on coverage per cent of the key (as a square when square, filling
        /// that area when stretch, else in its own proportions), its first numlines text lines, each
        /// with its font, colour and alignment, and its border (penwidth in hundredths of a
        /// millimetre).
        /// </summary>
        private Bitmap LegendBitmap(PANEL_LABELS pl, int k)
        {
            const float dpi = 300;
            int width = Math.Max(1, (int)Math.Round(pl.keywidth[k] / 25.4 * dpi));
            int height = Math.Max(1, (int)Math.Round(pl.keyheight[k] / 25.4 * dpi));
            Bitmap legend = new Bitmap(width, height);
            legend.SetResolution(dpi, dpi);
            using (Graphics g = Graphics.FromImage(legend))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                Rectangle key = new Rectangle(0, 0, width, height);
                using (Brush b = new SolidBrush(pl.bkgcolor[k]))
                    g.FillRectangle(b, key);

                Image image = pl.rawimage[k];
                if (pl.applyimage[k] && image != null)
                {
                    float w = width * pl.coverage[k] / 100f;
                    float h = height * pl.coverage[k] / 100f;
                    if (pl.square[k])
                        w = h = Math.Min(w, h);
                    if (!pl.stretch[k])
                    {
                        float ratio = Math.Min(w / image.Width, h / image.Height);
                        w = image.Width * ratio;
                        h = image.Height * ratio;
                    }
                    g.DrawImage(image, (width - w) / 2, (height - h) / 2, w, h);
                }

                for (int i = 0; i < pl.numlines[k] && i < 3; i++)
                {
                    if (string.IsNullOrEmpty(pl.lines[i, k]))
                        continue;
                    int alignment = (int)pl.alignments[i, k];
                    // The font in pixels of the legend's resolution, whatever resolution the
                    // graphics assumes.
                    Font f = pl.fonts[i, k];
                    using (Font font = new Font(f.FontFamily, f.SizeInPoints * dpi / 72, f.Style, GraphicsUnit.Pixel))
                    using (StringFormat sf = new StringFormat())
                    using (Brush b = new SolidBrush(pl.textcolors[i, k]))
                    {
                        // ContentAlignment: bits 0-2 top, 4-6 middle, 8-10 bottom; left, center,
                        // right within each.
                        sf.Alignment = (alignment & 0x111) != 0 ? StringAlignment.Near : (alignment & 0x222) != 0 ? StringAlignment.Center : StringAlignment.Far;
                        sf.LineAlignment = (alignment & 0x7) != 0 ? StringAlignment.Near : (alignment & 0x70) != 0 ? StringAlignment.Center : StringAlignment.Far;
                        g.DrawString(pl.lines[i, k], font, b, key, sf);
                    }
                }

                if (pl.penwidth[k] > 0)
                {
                    float penWidth = pl.penwidth[k] / 2540f * dpi;
                    using (Pen p = new Pen(pl.bordercolor[k], penWidth))
                        g.DrawRectangle(p, penWidth / 2, penWidth / 2, width - penWidth, height - penWidth);
                }
            }
            return legend;
        }

        /// <summary>
        /// The Labels tab shows each key's legend over the key.
        /// </summary>
        private void IMFull_Paint(object sender, PaintEventArgs e)
        {
            if (xd == null || panellabels == null)
                return;
            foreach (ButtonLayout bl in IMFull.DeviceLayout)
            {
                int k = xd.XKControl.XKbutton.FindIndex(xkb => xkb.CID == bl.CID);
                if (k < 0 || k >= panellabels[0].labelexisits.Length || !panellabels[0].labelexisits[k])
                    continue;
                using (Bitmap legend = LegendBitmap(panellabels[0], k))
                    e.Graphics.DrawImage(legend, bl.PathData.GetBounds());
            }
        }

        /// <summary>
        /// Lays the legends out on pages, each size in rows of its own (sheets 0), or on a sheet of
        /// pre-cut cards of one key size (1 single, 2 wide, 3 tall, 4 quad), and shows the pages in
        /// the preview or prints them on the printer chosen in the print dialog.
        /// </summary>
        private void PrintLegends(int sheets, bool preview)
        {
            if (xd == null || panellabels == null)
                return;
            precutsheets = sheets;
            printthiskey = 0;
            nofillprintpanel = false;
            tootall.Clear();
            tootallflag = false;

            PrintDocument doc = new PrintDocument();
            doc.DocumentName = "Legends";
            doc.BeginPrint += pdBeginPrint;
            doc.EndPrint += pdEndPrint;
            doc.PrintPage += Doc_PrintPage;
            if (preview)
            {
                printPreviewDialog1.Document = doc;
                printPreviewDialog1.ShowDialog(this);
            }
            else
            {
                printDialog1.Document = doc;
                if (printDialog1.ShowDialog(this) == DialogResult.OK)
                    doc.Print();
            }
        }

        private void toolStripMenuItemPrintPreview_Click(object sender, EventArgs e)
        {
            PrintLegends(0, true);
        }

        private void toolStripMenuItemPrintLegends_Click(object sender, EventArgs e)
        {
            PrintLegends(0, false);
        }

        private void singleprintWithPreviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PrintLegends(1, true);
        }

        private void singleprintToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PrintLegends(1, false);
        }

        // The Wide, Tall and Quad handlers serve both items of their sheet, Print with Preview
        // and Print.
        private void wideprintWithPreviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PrintLegends(2, sender == wideprintWithPreviewToolStripMenuItem);
        }

        private void tallprintWithPreviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PrintLegends(3, sender == tallprintWithPreviewToolStripMenuItem);
        }

        private void quadprintWithPreviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PrintLegends(4, sender == quadprintWithPreviewToolStripMenuItem);
        }

        /// <summary>
        /// The chosen legend file replaces the legends; they are kept as the script's own.
        /// </summary>
        private void importLegendsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (xd == null || panellabels == null)
                return;
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Legends|*.lgd";
            ofd.InitialDirectory = Path.GetDirectoryName(xd.ScriptPath);
            if (ofd.ShowDialog(this) != DialogResult.OK)
                return;
            ClearOutLegends(-1);
            FillDefaultLegendLines(-1);
            ReadLegendFile(ofd.FileName);
            WriteLegendFile("");
            IMFull.Invalidate();
        }

        private void exportLegendsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (xd == null || panellabels == null)
                return;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Legends|*.lgd";
            sfd.InitialDirectory = Path.GetDirectoryName(xd.ScriptPath);
            sfd.FileName = Path.GetFileName(GetLegendFilename());
            if (sfd.ShowDialog(this) == DialogResult.OK)
                WriteLegendFile(sfd.FileName);
        }

        /// <summary>
        /// Every key loses its legend and gets the size of its key group again.
        /// </summary>
        private void clearAllLegendsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (xd == null || panellabels == null)
                return;
            ClearOutLegends(-1);
            FillDefaultLegendLines(-1);
            SetKeySizes();
            WriteLegendFile("");
            IMFull.Invalidate();
        }

        #endregion
    }
}
