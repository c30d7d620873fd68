/*
 * Launches a helper program, rotates the device pictures and records the angle in the device
 * script, reads settings from the script's tagged comment block, and prints key labels. Printing
 * is paged. Doc_PrintPage runs once per page, has FillPrintPanelLayout work out each key's size
 * and position in inches, then draws the key bitmaps that fit. State kept on the form between
 * pages (printthiskey, the tootall list, nofillprintpanel and tootallflag) carries the print run
 * from one page to the next. Keys past the right edge shift the layout left for the next page.
 * Keys past the bottom are queued, shifted up and printed on later pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Security.Permissions;
using ControlLib;
using MWLib;
using System.Drawing.Imaging;
using System.Windows.Forms.VisualStyles;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml.Serialization;

namespace MW3g
{
        public partial class FormMain : Form
        {
                /// <summary>
                /// Starts DeviceFinder.exe from the startup directory. If the file is not there,
                /// the click does nothing and no message is shown.
                /// </summary>
                private void toolStripMenuItemDeviceFinder_Click(object sender, EventArgs e)
                {
                        if (File.Exists(MWLib.MW.STARTDIR + "\\DeviceFinder.exe"))
                        {
                                System.Diagnostics.Process process = new System.Diagnostics.Process();
                                process.StartInfo.FileName = MWLib.MW.STARTDIR + "\\DeviceFinder.exe";
                                // CreateNoWindow only takes effect when UseShellExecute is false,
                                // which is why both are set together.
                                process.StartInfo.CreateNoWindow = true;
                                process.StartInfo.UseShellExecute = false;
                                process.Start();
                                // Dispose releases the Process component's own resources right
                                // after Start; the launched program keeps running on its own.
                                process.Dispose();
                        }
                }


                /// <summary>
                /// Turns both the scaled image IM and the full-size image IMFull by 90 degrees
                /// clockwise, then fits IM inside the given box while keeping its aspect ratio. The
                /// loading flag separates replaying a stored rotation (pictures only) from a user
                /// rotation, which also advances RotationDegree and writes it back into the script.
                /// Nothing happens when the device is null or not rotatable.
                /// </summary>
                private void RotateDeviceImages(XKDevice xkd, bool loading, int imageBoxwidth, int imageBoxheight)
                {
                        if (xkd != null && xkd.Rotatable)
                        {
                                // The cast throws if IM.Image is not a Bitmap. RotateFlip turns
                                // the bitmap in place and swaps its width and height, and the
                                // turned bitmap is then handed back to IM.
                                Bitmap workingimage = (Bitmap)IM.Image;
                                workingimage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                IM.Image = workingimage;
                                // The ratios are taken from the image's size after rotation. For
                                // example, with a 400 x 300 box and a rotated image of 200 x 500,
                                // HeightRatio is 0.6 and WidthRatio is 2, so the else branch gives
                                // width 120 and height 300.
                                double HeightRatio = (System.Convert.ToDouble(imageBoxheight) / System.Convert.ToDouble(IM.Image.Size.Height));
                                double WidthRatio = (System.Convert.ToDouble(imageBoxwidth) / System.Convert.ToDouble(IM.Image.Size.Width));
                                // The smaller ratio decides the fit. When the height has more room
                                // than the width, the width is pinned to the box and the height is
                                // scaled by WidthRatio.
                                if (HeightRatio > WidthRatio)
                                {
                                        IM.Height = System.Convert.ToInt32(System.Convert.ToDouble(IM.Image.Size.Height) * WidthRatio);
                                        IM.Width = imageBoxwidth;
                                }
                                else
                                {
                                        IM.Width = System.Convert.ToInt32(System.Convert.ToDouble(IM.Image.Size.Width) * HeightRatio);
                                        IM.Height = imageBoxheight;
                                }

                                Bitmap workingimagefull = (Bitmap)IMFull.Image;
                                workingimagefull.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                IMFull.Image = workingimagefull;
                                // The full-size copy is not scaled. Its control is simply resized
                                // to match the rotated bitmap's swapped dimensions.
                                IMFull.Size = new System.Drawing.Size(IMFull.Image.Width,IMFull.Image.Height);

                                if (!loading)
                                {
                                        // The angle steps through 0, 90, 180, 270 and back to 0.
                                        // Only a value of exactly 360 is reset, so a stored angle
                                        // that is not a multiple of 90 would never wrap.
                                        int degree = xkd.RotationDegree;
                                        degree += 90;
                                        if (degree == 360)
                                                degree = 0;
                                        xkd.RotationDegree = degree;
                                        // The new angle is stored in the device script so it can
                                        // be found again later.
                                        UpdateScriptRotation(degree);
                                }
                        }
                }

                /// <summary>
                /// Turns every button outline of both images by 90 degrees. The rotation about the
                /// origin maps a point (x, y) to (-y, x), and the following translation by the
                /// control's width maps it to (Width - y, x), which puts the outline back in
                /// positive coordinates. The width read is the control's width at the moment of the
                /// call, so the result depends on whether the controls have already been resized
                /// for the rotated image.
                /// </summary>
                private void rotateButtonCoordinates()
                {
                        GraphicsPath gp;
                        Matrix m;
                        foreach (ButtonLayout bl in IM.DeviceLayout)
                        {
                                gp = bl.PathData;
                                // A fresh Matrix is built for each path so one path's transform
                                // does not build up on the next. Rotate and then Translate are
                                // both appended, which means the rotation is applied first.
                                m = new Matrix();
                                m.Rotate(90, MatrixOrder.Append);
                                m.Translate(IM.Width, 0, MatrixOrder.Append);
                                gp.Transform(m);
                        }
                        foreach (ButtonLayout bl in IMFull.DeviceLayout)
                        {
                                gp = bl.PathData;
                                m = new Matrix();
                                m.Rotate(90, MatrixOrder.Append);
                                m.Translate(IMFull.Width, 0, MatrixOrder.Append);
                                gp.Transform(m);
                        }

                }

                /// <summary>
                /// Writes "' Image Rotation: &lt;degree&gt;" into the script's tagged block and
                /// pushes the new source back into xd. It needs both an opening and a closing tag
                /// line; if either is missing, the script is left unchanged. When a rotation line
                /// already exists it is replaced, and otherwise one is inserted.
                /// </summary>
                private void UpdateScriptRotation(int rotationDegree)
                {
                        List<string> LineList = new List<string>(Regex.Split(xd.ScriptSource, "\r\n"));
                        int tag1 = -1;
                        int endtag1 = -1;
                        // The loop keeps overwriting the indexes, so tag1 and endtag1 end up at
                        // the last matching line of each kind. Only lines starting with an
                        // apostrophe count. A single line holding both tags sets both indexes.
                        for (int j = 0; j < LineList.Count(); j++)
                        {
                                if (LineList[j].StartsWith("'") && LineList[j].Contains("[MWTAG1]"))
                                {
                                        tag1 = j;
                                }
                                if (LineList[j].StartsWith("'") && LineList[j].Contains("[/MWTAG1]"))
                                {
                                        endtag1 = j;
                                }
                        }

                        if (tag1 >= 0 && endtag1 >= 0)
                        {
                                bool found = false;
                                // If the closing tag comes before the opening tag, this loop does
                                // not run, and the insert below uses position tag1 + 1.
                                for (int i = tag1; i <= endtag1; i++)
                                {
                                        if (LineList[i].StartsWith("'") && LineList[i].Contains("Image Rotation:"))
                                        {
                                                found = true;
                                                // The whole line is replaced, so any other text that
                                                // followed the rotation value on it is dropped.
                                                LineList[i] = "' Image Rotation: " + rotationDegree;
                                                string strTempScriptSource1 = "";
                                                // The edited line list is joined back into one
                                                // string through the ref parameter and only then
                                                // assigned, so xd.ScriptSource is replaced in a
                                                // single step.
                                                MWLib.MW.ScriptLinesToString(LineList, ref strTempScriptSource1);
                                                xd.ScriptSource = strTempScriptSource1;

                                                // The refresh runs inside the loop, so if the block
                                                // holds several rotation lines, each one is
                                                // rewritten and the refresh runs once per line.
                                                LorvarioUpdateSelectedDevice(null, true);
                                                UpdateScriptInfo();
                                        }
                                }
                                if (!found)
                                {
                                        // If no rotation line exists, a new one is inserted before
                                        // the line just above the closing tag, but after the
                                        // opening tag.
                                        LineList.Insert(Math.Max(endtag1 - 1, tag1 + 1), "' Image Rotation: " + rotationDegree);
                                        string strTempScriptSource2 = "";
                                        MWLib.MW.ScriptLinesToString(LineList, ref strTempScriptSource2);
                                        xd.ScriptSource = strTempScriptSource2;

                                        LorvarioUpdateSelectedDevice(null, true);
                                        UpdateScriptInfo();
                                }
                        }
                }

                /// <summary>
                /// Rotates the selected device's pictures, swaps the key sizes when needed, and
                /// rebuilds the device view. Because RotateDeviceImages runs first, the test below
                /// sees the angle after the rotation.
                /// </summary>
                private void RotatetoolStripMenuItem_Click(object sender, EventArgs e)
                {
                        if (xd != null)
                        {
                                RotateDeviceImages(xd, false, IM.Width, IM.Height);
                                // The swap happens when the angle is an odd multiple of 90. At 90,
                                // 90 / 90 = 1 is odd, so widths and heights are swapped; at 180, 2
                                // is even, so nothing is swapped. A device that is not rotatable
                                // keeps its angle, but this test still runs on that angle.
                                if ((xd.RotationDegree / 90) % 2 != 0)
                                {
                                        // keyheights must have at least as many entries as
                                        // keywidths, or this loop throws. The entries are swapped
                                        // pairwise by index.
                                        for (int i = 0; i < keywidths.Count; i++)
                                        {
                                                string tmp = keyheights[i];
                                                keyheights[i] = keywidths[i];
                                                keywidths[i] = tmp;
                                        }
                                }
                                // The key sizes are applied first and the GUI is rebuilt from xd
                                // afterwards.
                                SetKeySizes();
                                LoadDeviceGUI(xd, false);
                        }
                }

                /// <summary>
                /// Clicking the label acts like clicking the combo box: it gives the box focus and
                /// opens its list.
                /// </summary>
                private void labelApp_Click(object sender, EventArgs e)
                {
                        comboBoxApp.Focus();
                        comboBoxApp.DroppedDown = true;
                }

                /// <summary>
                /// The delegate matches SetText's signature, so SetText can pass itself to Invoke.
                /// </summary>
                delegate void SetTextCallback(string text);

                /// <summary>
                /// Sets c.Text from any thread. On a thread that is not the UI thread, the call is
                /// sent back through the form's Invoke, which blocks until the UI thread has run
                /// SetText again and the assignment has gone through.
                /// </summary>
                private void SetText(string text)
                {
                        if (c.InvokeRequired)
                        {
                                SetTextCallback d = new SetTextCallback(SetText);
                                this.Invoke(d, new object[] { text });
                        }
                        else
                        {
                                c.Text = text;
                        }
                }

                /// <summary>
                /// Reads the value after "Default Mode:" from the first comment line that contains
                /// it inside the last tagged block, with the surrounding blanks trimmed. It returns
                /// "Software" when the device is null, when either tag is missing, or when no such
                /// line exists. For example, "' Default Mode: Hardware " gives "Hardware".
                /// </summary>
                private string GetScriptMode(XKDevice xkd)
                {
                        if (xkd == null)
                        {
                                return "Software";
                        }

                        // The script is split only on CRLF, so a script using bare LF line breaks
                        // is seen as a single line.
                        List<string> LineList = new List<string>(Regex.Split(xkd.ScriptSource, "\r\n"));
                        int tag1 = -1;
                        int endtag1 = -1;
                        for (int j = 0; j < LineList.Count(); j++)
                        {
                                if (LineList[j].StartsWith("'") && LineList[j].Contains("[MWTAG1]"))
                                {
                                        tag1 = j;
                                }
                                if (LineList[j].StartsWith("'") && LineList[j].Contains("[/MWTAG1]"))
                                {
                                        endtag1 = j;
                                }
                        }

                        if (tag1 >= 0 && endtag1 >= 0)
                        {
                                for (int i = tag1; i <= endtag1; i++)
                                {
                                        if (LineList[i].StartsWith("'") && LineList[i].Contains("Default Mode:"))
                                        {
                                                // The added 13 is the length of "Default Mode:", so
                                                // the substring starts right after the colon. An
                                                // empty value is returned as it is; it does not fall
                                                // back to "Software".
                                                int indexmode = LineList[i].IndexOf("Default Mode:") + 13;
                                                string defaultmode = "";
                                                defaultmode = LineList[i].Substring(indexmode);
                                                defaultmode = MWLib.Util.TrimLeadingWhiteSpaces(defaultmode);
                                                defaultmode = MWLib.Util.TrimTrailingWhiteSpaces(defaultmode);
                                                return defaultmode;
                                        }
                                }
                        }
                        return "Software";
                }

                /// <summary>
                /// Reads the "Show Select Mode:" flag from the tagged block. The defaults differ by
                /// case: a null device gives false, but a missing tag or a missing line gives true.
                /// The value is upper-cased before being compared with "TRUE", so "true" and "True"
                /// count, while anything else, such as "yes", gives false.
                /// </summary>
                private bool GetShowSelectMode(XKDevice xkd)
                {
                        if (xkd == null)
                        {
                                return false;
                        }

                        List<string> LineList = new List<string>(Regex.Split(xkd.ScriptSource, "\r\n"));
                        int tag1 = -1;
                        int endtag1 = -1;
                        for (int j = 0; j < LineList.Count(); j++)
                        {
                                if (LineList[j].StartsWith("'") && LineList[j].Contains("[MWTAG1]"))
                                {
                                        tag1 = j;
                                }
                                if (LineList[j].StartsWith("'") && LineList[j].Contains("[/MWTAG1]"))
                                {
                                        endtag1 = j;
                                }
                        }

                        if (tag1 >= 0 && endtag1 >= 0)
                        {
                                for (int i = tag1; i <= endtag1; i++)
                                {
                                        if (LineList[i].StartsWith("'") && LineList[i].Contains("Show Select Mode:"))
                                        {
                                                // The added 17 is the length of "Show Select Mode:",
                                                // so the substring starts right after the colon.
                                                int indexmode = LineList[i].IndexOf("Show Select Mode:") + 17;
                                                string showselectmode = "";
                                                showselectmode = LineList[i].Substring(indexmode);
                                                showselectmode = MWLib.Util.TrimLeadingWhiteSpaces(showselectmode);
                                                showselectmode = MWLib.Util.TrimTrailingWhiteSpaces(showselectmode);

                                                if (showselectmode.ToUpper() == "TRUE")
                                                {
                                                        return true;
                                                }
                                                else
                                                {
                                                        return false;
                                                }
                                        }
                                }
                        }
                        return true;
                }

                private void printStripMenuItem_Click(object sender, EventArgs e)
                {

                }

                private void pdBeginPrint(object sender, PrintEventArgs e)
                {

                }

                private void pdEndPrint(object sender, PrintEventArgs e)
                {

                }

                /// <summary>
                /// Prints one page and decides whether more pages follow. The page unit is set to
                /// inches so the layout values, which are in inches, can be used directly.
                /// PrintableArea, PageBounds and the hard margins are reported in hundredths of an
                /// inch, which is why those are divided by 100 or multiplied by 0.01.
                /// </summary>
                private void Doc_PrintPage(object sender, PrintPageEventArgs e)
                {
                        float printingboundaryleft = e.MarginBounds.Left;
                        float printingboundarytop = e.MarginBounds.Top;
                        // These fixed offsets, in inches, have the hard margin subtracted below
                        // because the printing origin sits at the printer's hard margin. For
                        // example, with HardMarginX of 25 (0.25 in), the offset is 0.51425 - 0.25
                        // = 0.26425 in, which puts column 0 about 0.514 in from the paper edge.
                        float margins = 0.51425f;
                        float topmargins = 0.5775f;
                        float left=0;
                        float top=0;
                        e.Graphics.PageUnit = GraphicsUnit.Inch;
                        float scale = 1;
                        float hardscale = 1;
                        // The layout is filled first, as it sets the landscape flag read below.
                        int MAXKEYS = panellabels[0].buttonname.Count();
                        // The layout is built only at the start of a print run. Later pages reuse
                        // it, already shifted, and this is also where the too-tall queue and the
                        // too-tall flag are reset.
                        if (!nofillprintpanel)
                        {
                                FillPrintPanelLayout(MAXKEYS);
                                tootall.Clear();
                                tootallflag=false;
                        }

                        float pagewidth = e.PageSettings.PrintableArea.Width/100;
                        float pageheight = e.PageSettings.PrintableArea.Height/100;
                        // In landscape, the printable width and height are swapped, so the fit
                        // tests below use the page's turned shape.
                        if (printpanellayouts[0].landscape)
                        {
                                pagewidth = e.PageSettings.PrintableArea.Height / 100;
                                pageheight = e.PageSettings.PrintableArea.Width / 100;
                        }
                        // Mono gives no printable area: there the whole page is printable.
                        if (pagewidth == 0)
                        {
                                pagewidth = e.PageBounds.Width / 100f;
                                pageheight = e.PageBounds.Height / 100f;
                        }

                        // The page ends either when every key has been handled or when a key
                        // overflowing to the right sets left beyond pagewidth. A key that is only
                        // too tall does not end the page; it is queued and the loop moves on.
                        while((left < pagewidth) && (printthiskey < MAXKEYS))
                        {
                                // currentkey holds the index being drawn, because printthiskey is
                                // advanced, or jumped to the next queued key, before this key's
                                // label data is copied below.
                                int currentkey = printthiskey;

                                // A left or top of -1 marks a key with no place on the sheet, as
                                // the card-sheet layout and the keyboard layout set, so such a key
                                // is skipped without drawing.
                                if ((printpanellayouts[0].top[printthiskey] > -1) && (printpanellayouts[0].left[printthiskey] > -1 ))
                                {
                                        float drawingboundaryleft = printpanellayouts[0].left[printthiskey];
                                        float drawingboundarytop = printpanellayouts[0].top[printthiskey];

                                        System.Drawing.Pen borderPen = new System.Drawing.Pen(Color.LightGray);

                                        // The border width is in inches. On card sheets it is 0,
                                        // which also removes the border from the fit test below.
                                        borderPen.Width = 0.010416667f;
                                        if (precutsheets != 0) borderPen.Width = 0;
                                        float drawingboundarywidth = printpanellayouts[0].width[printthiskey] * scale;
                                        float drawingboundaryheight = printpanellayouts[0].height[printthiskey] * scale;

                                        // left and top start as the key's paper position: the
                                        // layout position plus the margin offset. They are then
                                        // recomputed to include half the border on each side.
                                        left = drawingboundaryleft * scale + (margins - ((float)((e.PageSettings.HardMarginX) * 0.01)*hardscale));
                                        top = drawingboundarytop * scale + (topmargins - ((float)((e.PageSettings.HardMarginY) * 0.01)*hardscale));

                                        float x = left;
                                        float y = top;

                                        float width = printpanellayouts[0].width[printthiskey] * scale;
                                        float height = printpanellayouts[0].height[printthiskey] * scale;

                                        printingboundaryleft = x;
                                        printingboundarytop = y;

                                        float printingboundarywidth = width;
                                        float printingboundaryheight = height;

                                        // The fit test uses the outer edge of the border. For
                                        // example, a 0.551 in key at x = 1.0 with a 0.0104 in pen
                                        // spans from 0.9948 to 1.5562 in.
                                        left = printingboundaryleft - borderPen.Width / 2;
                                        top = printingboundarytop - borderPen.Width / 2;
                                        float generatemarginwidth = printingboundarywidth + borderPen.Width;
                                        float generatemarginheight = printingboundaryheight + borderPen.Width;

                                        bool onsecondsheet = false;
                                        bool ontopofsecondsheet= false;

                                        if ((left + generatemarginwidth) > pagewidth)
                                                onsecondsheet=true;
                                        if ((top+generatemarginheight) > pageheight)
                                                ontopofsecondsheet = true;

                                        // Only too wide: the key is left for the next page.
                                        // ShiftPrintPanelLeft moves it and every later key left so
                                        // that it starts at 0, and printthiskey stays on it.
                                        // Because the layout is not refilled on the next page, the
                                        // shift carries over.
                                        if(onsecondsheet && !ontopofsecondsheet)
                                        {
                                                left=pagewidth+1;
                                                ShiftPrintPanelLeft(printthiskey,MAXKEYS);
                                        }
                                        else if(ontopofsecondsheet && !onsecondsheet)
                                        {
                                                // Too tall: the key is remembered for a later page
                                                // and the loop continues with the next key.
                                                tootall.Add(printthiskey);
                                                printthiskey++;
                                        }
                                        else if(ontopofsecondsheet && onsecondsheet)
                                        {
                                                // A key that overflows both ways is treated like one
                                                // that is only too tall, so it is queued rather than
                                                // moved to the next page horizontally.
                                                tootall.Add(printthiskey);
                                                printthiskey++;
                                        }
                                        else
                                        {
                                                // During the too-tall pass, keys are visited through
                                                // the queue instead of in order. The drawn key is
                                                // removed, the next queued key is taken, and when
                                                // the queue is empty MAXKEYS + 1 ends the run.
                                                if(tootallflag)
                                                {
                                                        tootall.Remove(printthiskey);
                                                        if(tootall.Count > 0)
                                                        {
                                                                printthiskey = tootall[0];
                                                        }
                                                        else
                                                        {
                                                                // MAXKEYS + 1, rather than MAXKEYS, stops the
                                                                // end-of-page check from starting another too-tall
                                                                // pass; with the queue empty, the run finishes.
                                                                printthiskey = MAXKEYS+1;
                                                                tootallflag=false;
                                                        }
                                                }
                                                else
                                                {
                                                        printthiskey++;
                                                }

                                                // This key's label settings are copied from column
                                                // currentkey into slot 0 of currentpanellabel, so
                                                // that slot holds this key's data by the time
                                                // PrintKey is called. Every field PrintKey needs has
                                                // to be copied here before that call.
                                                program.main.currentpanellabel[0].labelexisits[0] = program.main.panellabels[0].labelexisits[currentkey];
                                                program.main.currentpanellabel[0].lines[0,0] = program.main.panellabels[0].lines[0,currentkey];
                                                program.main.currentpanellabel[0].lines[1,0] = program.main.panellabels[0].lines[1,currentkey];
                                                program.main.currentpanellabel[0].lines[2,0] = program.main.panellabels[0].lines[2,currentkey];
                                                program.main.currentpanellabel[0].defaultcaption[0] = program.main.panellabels[0].defaultcaption[currentkey];
                                                program.main.currentpanellabel[0].alignments[0,0] = program.main.panellabels[0].alignments[0,currentkey];
                                                program.main.currentpanellabel[0].alignments[1,0] = program.main.panellabels[0].alignments[1,currentkey];
                                                program.main.currentpanellabel[0].alignments[2,0] = program.main.panellabels[0].alignments[2,currentkey];
                                                program.main.currentpanellabel[0].numlines[0] = program.main.panellabels[0].numlines[currentkey];
                                                program.main.currentpanellabel[0].fonts[0,0] = program.main.panellabels[0].fonts[0,currentkey];
                                                program.main.currentpanellabel[0].fonts[1,0] = program.main.panellabels[0].fonts[1,currentkey];
                                                program.main.currentpanellabel[0].fonts[2,0] = program.main.panellabels[0].fonts[2,currentkey];
                                                program.main.currentpanellabel[0].textcolors[0,0] = program.main.panellabels[0].textcolors[0,currentkey];
                                                program.main.currentpanellabel[0].textcolors[1,0] = program.main.panellabels[0].textcolors[1,currentkey];
                                                program.main.currentpanellabel[0].textcolors[2,0] = program.main.panellabels[0].textcolors[2,currentkey];
                                                program.main.currentpanellabel[0].bkgcolor[0] = program.main.panellabels[0].bkgcolor[currentkey];
                                                program.main.currentpanellabel[0].bordercolor[0] = program.main.panellabels[0].bordercolor[currentkey];
                                                program.main.currentpanellabel[0].penwidth[0] = program.main.panellabels[0].penwidth[currentkey];
                                                program.main.currentpanellabel[0].rawimage[0] = program.main.panellabels[0].rawimage[currentkey];
                                                program.main.currentpanellabel[0].imagepath[0] = program.main.panellabels[0].imagepath[currentkey];
                                                program.main.currentpanellabel[0].stretch[0] = program.main.panellabels[0].stretch[currentkey];
                                                program.main.currentpanellabel[0].square[0] = program.main.panellabels[0].square[currentkey];
                                                program.main.currentpanellabel[0].coverage[0] = program.main.panellabels[0].coverage[currentkey];
                                                program.main.currentpanellabel[0].buttonname[0] = program.main.panellabels[0].buttonname[currentkey];
                                                program.main.currentpanellabel[0].keywidth[0] = program.main.panellabels[0].keywidth[currentkey];
                                                program.main.currentpanellabel[0].keyheight[0] = program.main.panellabels[0].keyheight[currentkey];
                                                program.main.currentpanellabel[0].keyname[0] = program.main.panellabels[0].keyname[currentkey];
                                                program.main.currentpanellabel[0].applyimage[0] = program.main.panellabels[0].applyimage[currentkey];

                                                Bitmap ManualBitmap = program.form1.PrintKey();

                                                // The bitmap is stretched into the key's rectangle
                                                // in inches. It is disposed right after drawing
                                                // because a new bitmap is made for every key.
                                                e.Graphics.DrawImage(ManualBitmap, x, y, width, height);
                                                ManualBitmap.Dispose();

                                                // The light border is drawn only for plain paper. It
                                                // is centred on the key's edge, half a pen width
                                                // outside the image.
                                                if (precutsheets == 0)
                                                        e.Graphics.DrawRectangle(borderPen, x - borderPen.Width / 2, y - borderPen.Width / 2, width + borderPen.Width, height + borderPen.Width);
                                        }
                                        // The pen is created and disposed for each placed key,
                                        // whichever branch above was taken.
                                        borderPen.Dispose();
                                }
                                else
                                {
                                        printthiskey++;
                                }
                        }

                        // More pages follow while keys remain, or while all keys have been passed
                        // but some are still queued as too tall.
                        if ((printthiskey < MAXKEYS) || ((printthiskey >= MAXKEYS) && (tootall.Count > 0)))
                        {
                                nofillprintpanel = true; //don't refill array for second pass, overwriting first pass's tootalls
                                e.HasMorePages=true;
                                // When the ordinary pass ends exactly at MAXKEYS, the too-tall
                                // pass begins. It starts at the first queued key, in the order the
                                // keys were queued, moves the queued keys up to the top of the
                                // sheet, and turns on the queue-driven stepping.
                                if (printthiskey == MAXKEYS)
                                {
                                        printthiskey=tootall[0];
                                        ShiftPrintPanelUp(printthiskey,MAXKEYS);
                                        tootallflag=true;
                                }
                                return;
                        }
                        else
                        {
                                // Resetting these fields lets the next print run start from key 0
                                // with a freshly built layout.
                                nofillprintpanel = false;
                                e.HasMorePages=false;
                                printthiskey=0;
                        }
                }

                /// <summary>
                /// Moves key keynum and every later key left by keynum's own left value, so keynum
                /// lands at 0. For example, lefts of 6.2 and 6.9 become 0 and 0.7. Keys before
                /// keynum are not changed. Keys at -1 move further negative and are still skipped
                /// by the -1 check.
                /// </summary>
                private void ShiftPrintPanelLeft(int keynum, int MAXKEYS)
                {
                        float leftoffset = printpanellayouts[0].left[keynum];
                        for(int index = keynum;index < MAXKEYS;index++)
                        {
                                printpanellayouts[0].left[index] = printpanellayouts[0].left[index] - leftoffset;
                        }
                }

                /// <summary>
                /// Rebuilds the layout, which undoes earlier left shifts, and then moves the queued
                /// keys up by the smallest top among them, so the highest queued key lands at 0.
                /// For example, tops of 9.2 and 10.0 become 0 and 0.8. Keys that are not queued are
                /// not moved. keynum does not affect the result.
                /// </summary>
                private void ShiftPrintPanelUp(int keynum, int MAXKEYS)
                {
                        //needs to be 2 pass, first to find min top of tootalls, 2nd to execute
                        FillPrintPanelLayout(MAXKEYS);
                        // The starting value only needs to be larger than any top in the layout.
                        float topmostofinterest=10000;
                        for(int i=0;i < tootall.Count;i++)
                        {
                                int j = tootall[i];
                                if(printpanellayouts[0].top[j] < topmostofinterest)
                                        topmostofinterest=printpanellayouts[0].top[j];
                        }
                        for(int i=0;i < tootall.Count;i++)
                        {
                                int j = tootall[i];
                                printpanellayouts[0].top[j] = printpanellayouts[0].top[j] - topmostofinterest;
                        }
                }

                /// <summary>
                /// Fills printpanellayouts[0] with each key's width, height, left and top in
                /// inches, based on panellabels[0] and precutsheets. A device with PID 210 uses a
                /// fixed keyboard layout that covers indexes 0 to 43 and limits the local MAXKEYS
                /// to 28.
                /// </summary>
                private void FillPrintPanelLayout(int MAXKEYS)
                {
                        bool kb=true;
                        if(xd != null)
                        {
                                if(xd.PID == 210) //this is for MSD168
                                {
                                        MAXKEYS = 28;
                                        kb=false;
                                }
                        }

                        int index;
                        float scale = 1;
                        float borderwidth = 0.010416667f;
                        // 0 means plain paper, and 1 to 4 select a card sheet. Any other value
                        // leaves the layout arrays as they were.
                        switch (precutsheets)
                        {
                        case 0: //Normal no precut sheet
                        if(kb)
                        {
                                // On plain paper, keys are grouped by distinct width-and-height
                                // pairs, in the order each pair first appears, and each group
                                // starts on new rows. Group 0 is taken from key 0 even if key 0
                                // has no label. For example, sizes A, A, B, A give the groups [A,
                                // B] and the map [0, 0, 1, 0].
                                List<float> sortedbysize = new List<float>();
                                List<float> sortedbyheight = new List<float>();
                                int[] mapofsortedbysize = new int[MAXKEYS];
                                int width = (int)Math.Round(panellabels[0].keywidth[0]);
                                int height = (int)Math.Round(panellabels[0].keyheight[0]);
                                // Sizes are rounded to whole millimetres before being converted.
                                // For example, 14.6 mm becomes 15 mm and then about 0.591 in.
                                double newwidth = (System.Convert.ToDouble(width)) * .0393700787*scale; //inches in 1 key, 25.4mm/inch
                                double newheight = (System.Convert.ToDouble(height)) * .0393700787 * scale;
                                printpanellayouts[0].width[0] = (float)newwidth;
                                printpanellayouts[0].height[0] = (float)newheight;
                                sortedbysize.Add(printpanellayouts[0].width[0]);
                                sortedbyheight.Add(printpanellayouts[0].height[0]);
                                for(index=0;index < MAXKEYS;index++)
                                {
                                        if (panellabels[0].labelexisits[index])
                                        {
                                                width = (int)Math.Round(panellabels[0].keywidth[index]);
                                                height = (int)Math.Round(panellabels[0].keyheight[index]);
                                                newwidth = (System.Convert.ToDouble(width)) * .0393700787 * scale;
                                                newheight = (System.Convert.ToDouble(height)) * .0393700787 * scale;
                                                printpanellayouts[0].width[index] = (float)newwidth;
                                                printpanellayouts[0].height[index] = (float)newheight;
                                                //search for matching size
                                                bool foundmatch=false;
                                                for(int sortedindex=0;sortedindex < sortedbysize.Count;sortedindex++)
                                                {
                                                        // Exact float comparison works here because both
                                                        // values come from the same whole-millimetre
                                                        // conversion.
                                                        if((printpanellayouts[0].width[index] == sortedbysize[sortedindex]) && (printpanellayouts[0].height[index] == sortedbyheight[sortedindex]))
                                                        {
                                                                mapofsortedbysize[index] = sortedindex;
                                                                foundmatch=true;
                                                                break;
                                                        }
                                                }
                                                if (!foundmatch)
                                                {
                                                        sortedbysize.Add(printpanellayouts[0].width[index]);
                                                        sortedbyheight.Add(printpanellayouts[0].height[index]);
                                                        mapofsortedbysize[index] = sortedbysize.Count-1;
                                                }
                                        }
                                }

                                //this next double loop puts all keys into rows, and also places keys in the same row by order
                                float left = 0;
                                float top = 0;
                                printpanellayouts[0].left[0] = left;
                                printpanellayouts[0].top[0] = top;
                                int prev = 0;
                                for(int matchsizesortedindex=0;matchsizesortedindex < sortedbysize.Count;matchsizesortedindex++)
                                {
                                        // The column limit comes from the group's width. For
                                        // example, 0.591 in gives 7 / 0.591 = 11.8, which
                                        // truncates to 11.
                                        int maxcols=FindMaxCols(sortedbysize[matchsizesortedindex]);
                                        int keysInRow=0;
                                        left=0;
                                        // Each group starts one row below the last placed key,
                                        // using that key's height plus the border. The first group
                                        // is forced back to 0.
                                        top = top + printpanellayouts[0].height[prev] + borderwidth;
                                        if(matchsizesortedindex == 0)
                                        {
                                                //hardsetting the very first graphcontext start
                                                top=0;
                                        }
                                        // For these PIDs, the column limit is fixed at 16 whatever
                                        // the key width.
                                        if((xd != null) && ((xd.PID == 1049) || (xd.PID == 1050) || (xd.PID == 1051) || (xd.PID == 1127) || (xd.PID == 1128) || (xd.PID == 1129) || (xd.PID == 1130) || (xd.PID == 1131) || (xd.PID == 1132) || (xd.PID == 625) || (xd.PID == 693) || (xd.PID == 1213) || (xd.PID == 1214) || (xd.PID == 1215) || (xd.PID == 1216)))
                                        {
                                                maxcols=16;
                                        }

                                        for(index=0;index < MAXKEYS;index++)
                                        {
                                                // Keys without a label are not written in this
                                                // branch, so they keep whatever layout values the
                                                // arrays already held.
                                                if((mapofsortedbysize[index] == matchsizesortedindex) && (panellabels[0].labelexisits[index]))
                                                {
                                                        printpanellayouts[0].left[index] = left;
                                                        left = left + printpanellayouts[0].width[index] + borderwidth;
                                                        keysInRow++;
                                                        // keysInRow counts the keys in the current row. When it
                                                        // passes maxcols, the key wraps to the start of a
                                                        // new row and the count restarts at 1 for that key.
                                                        // This means a row holds maxcols + 1 keys before
                                                        // wrapping.
                                                        if(keysInRow > maxcols)
                                                        {
                                                                //new row
                                                                left=0;
                                                                printpanellayouts[0].left[index] = left;
                                                                // The row step uses the height of prev, the key
                                                                // placed just before this one.
                                                                top = top + printpanellayouts[0].height[prev] + borderwidth;
                                                                left = left + printpanellayouts[0].width[index] + borderwidth;
                                                                keysInRow=1;
                                                                printpanellayouts[0].top[index] = top;
                                                        }
                                                        else
                                                        {
                                                                printpanellayouts[0].top[index] = top;
                                                        }
                                                        // prev carries across groups, so the next group's
                                                        // first row steps down by the last key's height.
                                                        prev = index;
                                                }
                                        }
                                }
                        }
                        else
                        {
                                // The fixed keyboard layout prints in landscape, and Doc_PrintPage
                                // swaps the page dimensions to match.
                                printpanellayouts[0].landscape=true;
                                for (index = 0; index < 28; index++) //first 28 keys have the same dimensions
                                {
                                        // These writes change panellabels' own key sizes as well
                                        // as the layout, so the label data itself is set to 18 by
                                        // 8 mm.
                                        panellabels[0].keywidth[index] = 18;
                                        panellabels[0].keyheight[index] = 8;
                                        int kbwidth = (int)Math.Round(panellabels[0].keywidth[index]);
                                        int kbheight = (int)Math.Round(panellabels[0].keyheight[index]);
                                        double newkbwidth = (System.Convert.ToDouble(kbwidth)) * .0393700787 * scale; //inches in 1 key, 25.4mm/inch
                                        double newkbheight = (System.Convert.ToDouble(kbheight)) * .0393700787 * scale;
                                        // Sizes are kept in inches. For example, 18 mm gives 0.709
                                        // in and 8 mm gives 0.315 in.
                                        printpanellayouts[0].width[index] = (float)newkbwidth;
                                        printpanellayouts[0].height[index] = (float)newkbheight;
                                }
                                        // A size of -1 marks keys that are absent. Their converted
                                        // size turns out slightly negative, but they are given
                                        // position -1 below and skipped.
                                        panellabels[0].keywidth[28] = -1; panellabels[0].keyheight[28] = -1;
                                        panellabels[0].keywidth[29] = -1; panellabels[0].keyheight[29] = -1;
                                        panellabels[0].keywidth[30] = -1; panellabels[0].keyheight[30] = -1;
                                        panellabels[0].keywidth[31] = -1; panellabels[0].keyheight[31] = -1;
                                        panellabels[0].keywidth[32] = -1; panellabels[0].keyheight[32] = -1;
                                        panellabels[0].keywidth[33] = -1; panellabels[0].keyheight[33] = -1;
                                        panellabels[0].keywidth[34] = 14; panellabels[0].keyheight[34] = 6;
                                        panellabels[0].keywidth[35] = 14; panellabels[0].keyheight[35] = 6;
                                        panellabels[0].keywidth[36] = 14; panellabels[0].keyheight[36] = 6;
                                        panellabels[0].keywidth[37] = 14; panellabels[0].keyheight[37] = 6;
                                        panellabels[0].keywidth[38] = 13; panellabels[0].keyheight[38] = 13;
                                        panellabels[0].keywidth[39] = 9; panellabels[0].keyheight[39] = 9;
                                        panellabels[0].keywidth[40] = 10; panellabels[0].keyheight[40] = 10;
                                        panellabels[0].keywidth[41] = 13; panellabels[0].keyheight[41] = 13;
                                        panellabels[0].keywidth[42] = -1; panellabels[0].keyheight[42] = -1;
                                        panellabels[0].keywidth[43] = -1; panellabels[0].keyheight[43] = -1;
                                for (index = 28; index < 44; index++) //now specify dimensions of extra keys
                                {
                                        int kbwidth = (int)Math.Round(panellabels[0].keywidth[index]);
                                        int kbheight = (int)Math.Round(panellabels[0].keyheight[index]);
                                        double newkbwidth = (System.Convert.ToDouble(kbwidth)) * .0393700787 * scale;
                                        double newkbheight = (System.Convert.ToDouble(kbheight)) * .0393700787 * scale;
                                        printpanellayouts[0].width[index] = (float)newkbwidth;
                                        printpanellayouts[0].height[index] = (float)newkbheight;
                                }
                                //now do positions
                                        printpanellayouts[0].left[0] = 0; printpanellayouts[0].top[0] = 0;
                                // Within a row, each left adds the width of the current key
                                // instead of the previous one, with no border gap. Because the
                                // first 28 keys share one width, this gives 0, 0.709, 1.417 and so
                                // on.
                                for (index = 1; index < 14; index++) //14 Main Keys
                                {
                                        printpanellayouts[0].left[index] = printpanellayouts[0].left[index - 1] + printpanellayouts[0].width[index];//Next Key to right
                                        printpanellayouts[0].top[index] = 0;
                                }
                                        // The second row begins one inch below the first key's
                                        // bottom, for example 0.315 + 1 = 1.315 in.
                                        printpanellayouts[0].left[14] = 0; printpanellayouts[0].top[14] = printpanellayouts[0].height[0] + 1; //Shift over and down a bit
                                for (index = 15; index < 28; index++) //remaining main keys on Qwerty
                                {
                                        printpanellayouts[0].left[index] = printpanellayouts[0].left[index - 1] + printpanellayouts[0].width[index];//Next Key to right
                                        printpanellayouts[0].top[index] = printpanellayouts[0].top[14]; //Shift down to same as first Qwerty
                                }
                                // Every extra key is first marked as unplaced, and then 34 to 41
                                // are given positions in a third row.
                                for (index = 28; index < 44; index++) //remaining keys not on display
                                {
                                        printpanellayouts[0].left[index] = -1;
                                        printpanellayouts[0].top[index] = -1;
                                }
                                        // The third row sits below the second by one key height
                                        // plus the border. From here on, keys are chained with a
                                        // border gap, using the previous key's width.
                                        printpanellayouts[0].left[34] = 0; printpanellayouts[0].top[34] = printpanellayouts[0].top[14] + printpanellayouts[0].height[14] + borderwidth;
                                        printpanellayouts[0].left[35] = printpanellayouts[0].left[34] + printpanellayouts[0].width[34] + borderwidth; printpanellayouts[0].top[35] = printpanellayouts[0].top[34];
                                        printpanellayouts[0].left[36] = printpanellayouts[0].left[35] + printpanellayouts[0].width[35] + borderwidth; printpanellayouts[0].top[36] = printpanellayouts[0].top[34];
                                        printpanellayouts[0].left[37] = printpanellayouts[0].left[36] + printpanellayouts[0].width[36] + borderwidth; printpanellayouts[0].top[37] = printpanellayouts[0].top[34];
                                        printpanellayouts[0].left[38] = printpanellayouts[0].left[37] + printpanellayouts[0].width[37] + borderwidth; printpanellayouts[0].top[38] = printpanellayouts[0].top[34];
                                        printpanellayouts[0].left[39] = printpanellayouts[0].left[38] + printpanellayouts[0].width[38] + borderwidth; printpanellayouts[0].top[39] = printpanellayouts[0].top[34];
                                        printpanellayouts[0].left[40] = printpanellayouts[0].left[39] + printpanellayouts[0].width[39] + borderwidth; printpanellayouts[0].top[40] = printpanellayouts[0].top[34];
                                        printpanellayouts[0].left[41] = printpanellayouts[0].left[40] + printpanellayouts[0].width[40] + borderwidth; printpanellayouts[0].top[41] = printpanellayouts[0].top[34];
                        }
                        break;
                        // On pre-cut card sheets, only existing labels of the sheet's key size
                        // are printed (1 single, 2 wide, 3 tall, 4 quad: the order of keynames;
                        // a single is 14 × 13 mm). They all get the card-cell size, half a
                        // millimetre larger, and every other key keeps -1 and is skipped.
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                        {
                                int numcardkeys=0;
                                // keywidths and keyheights hold text, which is converted here.
                                // Text that is not a number makes Convert.ToInt32 throw a
                                // FormatException.
                                int cardwidth = Convert.ToInt32(keywidths[precutsheets - 1]);
                                int cardheight = Convert.ToInt32(keyheights[precutsheets - 1]);
                                // For example, a 14 mm cell becomes 14.5 mm, which is about 0.571
                                // in.
                                double newwidth = (cardwidth + 0.5) * .0393700787*scale;
                                double newheight  = (cardheight + 0.5) * .0393700787*scale;
                                // Every key is reset to -1 first. Only a key whose stored size
                                // exactly equals the card's whole-millimetre size, and whose label
                                // exists, gets the cell size.
                                for (index = 0; index < MAXKEYS; index++)
                                {
                                        printpanellayouts[0].width[index] = -1;
                                        printpanellayouts[0].height[index] = -1;
                                        printpanellayouts[0].left[index] = -1;
                                        printpanellayouts[0].top[index] = -1;
                                        if((panellabels[0].keywidth[index] == cardwidth) && (panellabels[0].keyheight[index] == cardheight) && (panellabels[0].labelexisits[index]))
                                        {
                                                numcardkeys+=1;
                                                printpanellayouts[0].width[index] = (float)newwidth;
                                                printpanellayouts[0].height[index] = (float)newheight;
                                        }
                                }
                                float left=0;
                                float top=0;
                                int prev=0;
                                int maxcols=FindMaxCols((float)newwidth);
                                int numcols=0;
                                // These are the gaps, in inches, after each cell and between rows.
                                // Everything is scaled by scale, which is 1.
                                float borderhorizoffset=0.055511810966999996f*scale;
                                float borderverticoffset=0.033070866107999995f*scale;
                                float printtobacks=0.09842519675f*scale;

                                int testrows=0;
                                int testpages=0;
                                float prototypeofanykeyheight=1028;
                                for (index = 0; index < MAXKEYS; index++)
                                {
                                        // The same match test as above is used, so the keys placed
                                        // here are exactly the ones given a cell size.
                                        if((panellabels[0].keywidth[index] == cardwidth) && (panellabels[0].keyheight[index] == cardheight) && (panellabels[0].labelexisits[index]))
                                        {
                                                // After maxcols cells, as many as fit across 7 in
                                                // (12 singles), the row wraps, and the next row is moved
                                                // down by one cell height plus printtobacks.
                                                if(numcols == maxcols)
                                                {
                                                        left=0;
                                                        printpanellayouts[0].left[index] = left;
                                                        top=top+printpanellayouts[0].height[prev] + printtobacks;
                                                        left = left + printpanellayouts[0].width[index] + borderhorizoffset;
                                                        numcols=0;
                                                        printpanellayouts[0].top[index] = top;
                                                }
                                                else if(numcols == 9)
                                                {
                                                        printpanellayouts[0].top[index] = top;
                                                        printpanellayouts[0].left[index] = left;
                                                        left = left + printpanellayouts[0].width[index] + borderverticoffset;
                                                }
                                                else
                                                {
                                                        printpanellayouts[0].top[index] = top;
                                                        printpanellayouts[0].left[index] = left;
                                                        left = left + printpanellayouts[0].width[index] + borderhorizoffset;
                                                }
                                                numcols+=1;

                                                prev = index;
                                                testrows+=1;
                                                // Integer division changes value once every 84
                                                // placed cells. After the 84th cell, 84 / 84 = 1
                                                // differs from 0, so every later cell is moved 1028
                                                // in further down. On any page shorter than that,
                                                // these cells fail Doc_PrintPage's height test and
                                                // are printed in the too-tall pass.
                                                if (testrows/84 != testpages)
                                                {
                                                        testpages = testrows/84;
                                                        top += prototypeofanykeyheight;
                                                }
                                        }
                                }

                        break;
                        }
                        }
                }

                /// <summary>
                /// Returns how many keys of the given width, in inches, fit across 7 in, truncating
                /// toward zero. For example, 0.709 in gives 9.87, which becomes 9, and any width
                /// over 7 in gives 0.
                /// </summary>
                private int FindMaxCols(float width)
                {
                        return (int)(7 / width);
                }
        }
}
