/*
 * Loads per-key legend settings (text, colours, fonts, images, sizes) from a text file of
 * "key_Property=value" lines into the first element of the shared panellabels arrays. It then
 * gives a default size to every key the file did not mention, either by grouping linked multi-keys
 * or, for one product id, from a fixed per-index table. ClearOutLegends(-1) allocates and resets
 * those arrays to the loaded device's button count, so it has to run before ReadLegendFile,
 * SetKeySize or SetKeySizes index them. ColorFromRGB and FontFromString turn comma-separated
 * values into drawing objects. SetKeySize looks up a size name in the parallel keynames, keywidths
 * and keyheights lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using MWLib;

namespace MW3g {
    public partial class FormMain : Form {

        /// <summary>
        /// Fills panellabels[0] from a legend file, then sizes each key the file did not mention.
        /// Properties not named in the file keep whatever values they held before the call. The
        /// label arrays must already be allocated, as ClearOutLegends(-1) does, because they are
        /// indexed directly.
        /// </summary>
        private void ReadLegendFile(string filename) {
            // Using "" as the filename will mean to use the default filename..
            if (xd == null) {
                // With no device loaded there is no script path to build a default name from and
                // no button list, so nothing is read or sized.
                return;
            }

            string file;
            if (filename != "") {
                file = filename;
            }
            else {
                string script_path = Path.GetDirectoryName(xd.ScriptPath);
                string base_name = "Legends";
                // A script at "<dir>\Pad1.xyz" gives "<dir>\Legends_Pad1.lgd". Unlike
                // GetLegendFilename, this name comes from the script's own file name, not from PID
                // and UID.
                file = script_path + "\\" + base_name + "_" + Path.GetFileNameWithoutExtension(xd.ScriptPath) + ".lgd";
            }
            // A missing file is not an error. Reading is skipped and only the default sizing pass
            // below runs.
            if (File.Exists(file)) {
                StreamReader file_reader = File.OpenText(file);
                string lgd_line = "";
                // The finally closes the reader even when a Convert call on a property value
                // throws. Such a throw also leaves the method before the sizing pass runs.
                try {
                while ((lgd_line = file_reader.ReadLine()) != null) {
                    // Lines without "_" are ignored. A line "5_Text1Text=Play" sets the first text
                    // line of key 5 to "Play".
                    if (lgd_line.Contains("_")) {
                        // The key number is everything before the first "_", so "12_ButtonName=Go"
                        // gives "12".
                        string keyval = lgd_line.Substring(0, lgd_line.IndexOf("_"));

                        int keynum = -1;
                        // A non-numeric key shows a warning and leaves keynum at -1, so the range
                        // test below drops the line. The warning repeats for each such line.
                        try { keynum = Convert.ToInt32(keyval); }
                        catch {
                            System.Windows.Forms.MessageBox.Show("Not a valid integer in legend file: " + file, "Error in Legend File", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        }

                        // A key the device does not have, or a line with no "=" after the
                        // "_", is skipped.
                        if (keynum > -1 && keynum < panellabels[0].labelexisits.Length && lgd_line.IndexOf("=") > lgd_line.IndexOf("_")) {
                            // The flag is set before the property name is checked. Even an
                            // unrecognised name marks the key as labelled, which keeps it out of
                            // the default sizing pass below.
                            panellabels[0].labelexisits[keynum] = true;
                            // The name runs from just past the first "_" to just before the first
                            // "=". The value is everything after that "=", so a value may itself
                            // contain "_" or "=".
                            string variable = lgd_line.Substring(lgd_line.IndexOf("_") + 1, lgd_line.IndexOf("=") - lgd_line.IndexOf("_") - 1);
                            string value = lgd_line.Substring(lgd_line.IndexOf("=") + 1);
                            // Names match exactly and are case-sensitive. An unknown name changes
                            // nothing beyond the labelexisits flag set above.
                            switch (variable) {
                                case "ButtonName":
                                    panellabels[0].buttonname[keynum] = value;
                                    break;
                                case "Text1Text":
                                    panellabels[0].lines[0, keynum] = value;
                                    break;
                                case "Text2Text":
                                    panellabels[0].lines[1, keynum] = value;
                                    break;
                                case "Text3Text":
                                    panellabels[0].lines[2, keynum] = value;
                                    break;
                                case "Text1Color":
                                    (panellabels[0].textcolors[0, keynum]) = ColorFromRGB(value);
                                    break;
                                case "Text2Color":
                                    (panellabels[0].textcolors[1, keynum]) = ColorFromRGB(value);
                                    break;
                                case "Text3Color":
                                    (panellabels[0].textcolors[2, keynum]) = ColorFromRGB(value);
                                    break;
                                case "Text1Align":
                                    // The number is cast straight to System.Drawing's
                                    // ContentAlignment, so "Text1Align=32" gives MiddleCenter and
                                    // 2 gives TopCenter. A non-numeric value throws.
                                    panellabels[0].alignments[0, keynum] = (ContentAlignment)Convert.ToInt32(value);
                                    break;
                                case "Text2Align":
                                    panellabels[0].alignments[1, keynum] = (ContentAlignment)Convert.ToInt32(value);
                                    break;
                                case "Text3Align":
                                    panellabels[0].alignments[2, keynum] = (ContentAlignment)Convert.ToInt32(value);
                                    break;
                                case "NumLines":
                                    // Stored as given; a non-numeric value throws.
                                    panellabels[0].numlines[keynum] = Convert.ToInt32(value);
                                    break;
                                case "Text1Font":
                                    // A value without two or three commas falls back to Arial 8
                                    // Regular inside FontFromString.
                                    panellabels[0].fonts[0, keynum] = FontFromString(value);
                                    break;
                                case "Text2Font":
                                    panellabels[0].fonts[1, keynum] = FontFromString(value);
                                    break;
                                case "Text3Font":
                                    panellabels[0].fonts[2, keynum] = FontFromString(value);
                                    break;
                                case "BorderColor":
                                    (panellabels[0].bordercolor[keynum]) = ColorFromRGB(value);
                                    break;
                                case "BkgColor":
                                    (panellabels[0].bkgcolor[keynum]) = ColorFromRGB(value);
                                    break;
                                case "BorderWidth":
                                    int borderwidth = -1;
                                    // An unparsable width leaves -1, which is stored as is.
                                    try { borderwidth = Convert.ToInt32(value); }
                                    catch { }
                                    panellabels[0].penwidth[keynum] = borderwidth;
                                    // Only 2, 4 and 8 are remapped, to 12, 25 and 50.
                                    // "BorderWidth=4" stores 25, while 3 or -1 is stored
                                    // unchanged.
                                    if (borderwidth == 2) { panellabels[0].penwidth[keynum] = 12; }
                                    if (borderwidth == 4) { panellabels[0].penwidth[keynum] = 25; }
                                    if (borderwidth == 8) { panellabels[0].penwidth[keynum] = 50; }
                                    break;
                                case "ImagePath":
                                    // A path without "*" is used exactly as written.
                                    if (value.IndexOf("*") == -1) {
                                        panellabels[0].imagepath[keynum] = value;
                                    }
                                    else {
                                        // A path containing "*\Legends" keeps only its file name
                                        // under the Legends folder beside the executable.
                                        // "*\Legends\a.png" becomes "<startup>\Legends\a.png", and
                                        // any folders in between are dropped.
                                        if (value.IndexOf("*\\Legends") != -1) {
                                            panellabels[0].imagepath[keynum] = Application.StartupPath + "\\Legends\\" + Path.GetFileName(value);
                                        }
                                        else {
                                            // Any other "*" path keeps its last folder name and
                                            // file name and resolves them as a sibling of the
                                            // script's folder. A script folder "C:\Data\Scripts"
                                            // and the value "*\Images\a.png" give
                                            // "C:\Data\Images\a.png".
                                            string scriptDir = Path.GetDirectoryName(xd.ScriptPath);
                                            string parentdir = scriptDir.Substring(0, scriptDir.LastIndexOf("\\"));
                                            string imageDirName = Path.GetDirectoryName(value);
                                            imageDirName = imageDirName.Substring(imageDirName.LastIndexOf("\\") + 1);
                                            string imgfilestring = parentdir + "\\" + imageDirName + "\\" + Path.GetFileName(value);
                                            panellabels[0].imagepath[keynum] = imgfilestring;
                                        }
                                    }
                                    //Need to check to see if image file is still found in the path given. If not, need to ignore imagepath and give error.
                                    if (File.Exists(panellabels[0].imagepath[keynum])) {
                                        // Image.FromFile keeps the file locked until the Image is
                                        // disposed.
                                        panellabels[0].rawimage[keynum] = Image.FromFile(panellabels[0].imagepath[keynum]);
                                    }
                                    else {
                                        if (panellabels[0].imagepath[keynum] != "") {
                                            string errorstr = "Missing image file: " + panellabels[0].imagepath[keynum];
                                            System.Windows.Forms.MessageBox.Show(errorstr, "Error in Legend File", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                                        }
                                    }
                                    break;
                                case "Square":
                                    // The comparison is case-insensitive. Any value other than
                                    // true or false leaves the previous setting.
                                    if (value.ToUpper() == "TRUE") {
                                        panellabels[0].square[keynum] = true;
                                    }
                                    else {
                                        if (value.ToUpper() == "FALSE") {
                                            panellabels[0].square[keynum] = false;
                                        }
                                    }
                                    break;
                                case "Stretch":
                                    if (value.ToUpper() == "TRUE") {
                                        panellabels[0].stretch[keynum] = true;
                                    }
                                    else {
                                        if (value.ToUpper() == "FALSE") {
                                            panellabels[0].stretch[keynum] = false;
                                        }
                                    }
                                    break;
                                case "KeyWidth":
                                    // Parsed as an integer even though the array holds doubles, so
                                    // text such as "12.5" throws here.
                                    panellabels[0].keywidth[keynum] = Convert.ToInt32(value);

                                    break;
                                case "KeyHeight":
                                    panellabels[0].keyheight[keynum] = Convert.ToInt32(value);

                                    break;
                                case "KeyName":
                                    panellabels[0].keyname[keynum] = value;

                                    break;
                                case "Coverage":
                                    int coverage = -1;
                                    try { coverage = Convert.ToInt32(value); }
                                    catch { }
                                    // Only 0 to 100 inclusive is accepted. An out-of-range or
                                    // unparsable value (-1) warns and keeps the previous coverage,
                                    // which is 100 after ClearOutLegends.
                                    if (coverage < 101 && coverage > -1) {
                                        panellabels[0].coverage[keynum] = coverage;
                                    }
                                    else {
                                        System.Windows.Forms.MessageBox.Show("Bad Coverage in the legend file: " + file, "Error in Legend File", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                                    }
                                    break;
                                case "ApplyImage":
                                    // Same rule as Square and Stretch: only true or false, in any
                                    // case, changes the flag.
                                    if (value.ToUpper() == "TRUE") {
                                        panellabels[0].applyimage[keynum] = true;
                                    }
                                    else {
                                        if (value.ToUpper() == "FALSE") {
                                            panellabels[0].applyimage[keynum] = false;
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
                }
                finally {
                    file_reader.Close();
                }
            }
            // Every device except product id 210 sizes unlabelled keys by multi-key grouping.
            // Product id 210 uses the fixed index table in the else branch instead.
            if (xd.PID != 210) {
                // The loop runs to the button count, so labelexisits must be at least that long.
                for (int key_index = 0; key_index < xd.XKControl.XKbutton.Count; key_index++) {
                    if (panellabels[0].labelexisits[key_index] == false) {

                        int main_key = -1;
                        // Captures the group tag after a "-", so a MultiKey containing "-m3"
                        // yields "m3".
                        string pattern = @"-(m[0-9]+)";
                        System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(xd.XKControl.XKbutton[key_index].MultiKey, pattern);
                        string dsize = "Standard Single";
                        if (m.Success) {
                            List<int> keylist = new List<int>();
                            string groupTag = m.Groups[1].Value;
                            // For tag "m3", a MultiKey containing "m3m-" marks the group's main
                            // key (if several match, the last index wins), and one containing
                            // "m3-" marks a member. Both go into keylist. "m31-" matches neither
                            // pattern.
                            for (int i = 0; i < xd.XKControl.XKbutton.Count; i++) {
                                if (System.Text.RegularExpressions.Regex.IsMatch(xd.XKControl.XKbutton[i].MultiKey, groupTag + "m-")) {
                                    main_key = i;
                                    keylist.Add(i);
                                }
                                else {
                                    if (System.Text.RegularExpressions.Regex.IsMatch(xd.XKControl.XKbutton[i].MultiKey, groupTag + "-")) {
                                        keylist.Add(i);
                                    }
                                }
                            }
                            // A group with members but no main key is dissolved. Each member's
                            // MultiKey is cleared in memory and in the script, and main_key stays
                            // -1, so the current key gets no size. Later members then fail the
                            // pattern and are sized as single keys.
                            if (main_key == -1 && keylist.Count > 0) {
                                for (int i = 0; i < keylist.Count; i++) {
                                    xd.XKControl.XKbutton[keylist[i]].MultiKey = "";
                                    ClearMultikeyFromScript(ref xd, xd.XKControl.XKbutton[keylist[i]].CID);
                                }
                                keylist.Clear();
                            }

                            // The size name depends on the group's size. Four keys give Quad. Two
                            // give Tall when their indices are adjacent (6 and 7) and Wide
                            // otherwise (6 and 14). Any other count keeps Single.
                            if (keylist.Count == 4) { dsize = "Standard Quad"; }
                            if (keylist.Count == 2) {
                                if (Math.Abs(keylist[1] - keylist[0]) == 1) { dsize = "Standard Tall"; }
                                else { dsize = "Standard Wide"; }
                            }
                        }
                        else {
                            // A key outside any group sizes itself as a single key.
                            main_key = key_index;
                        }

                        // A main key with its own legend lines keeps the file's sizes. Each
                        // unlabelled member of a group repeats this step for the same main key,
                        // which gives the same result each time.
                        if (main_key != -1 && panellabels[0].labelexisits[main_key] == false) {
                            SetKeySize(dsize, main_key);
                        }
                    }
                }
            }
            else {
                // For product id 210, each unlabelled key gets centred top, middle and bottom
                // alignment, two lines, Arial 7 fonts and a size chosen by its index.
                for (int key_index = 0; key_index < xd.XKControl.XKbutton.Count; key_index++) {
                    if (panellabels[0].labelexisits[key_index] == false) {
                        panellabels[0].alignments[0, key_index] = ContentAlignment.TopCenter;
                        panellabels[0].alignments[1, key_index] = ContentAlignment.MiddleCenter;
                        panellabels[0].alignments[2, key_index] = ContentAlignment.BottomCenter;
                        panellabels[0].numlines[key_index] = 2;
                        panellabels[0].fonts[0, key_index] = new Font("Arial", 7);
                        panellabels[0].fonts[1, key_index] = new Font("Arial", 7);
                        panellabels[0].fonts[2, key_index] = new Font("Arial", 7);
                        // Index ranges: 0–27 give 18×8; 28–33 and 42–43 give -1; 34–37 give 14×6;
                        // 38 and 41 give 13×13; 39 gives 9×9; 40 gives 10×10. Indices 44 and above
                        // keep their earlier size.
                        if (key_index > -1 && key_index < 28) {
                            panellabels[0].keywidth[key_index] = 18;
                            panellabels[0].keyheight[key_index] = 8;
                        }
                        if (key_index > 27 && key_index < 34) {
                            panellabels[0].keywidth[key_index] = -1;
                            panellabels[0].keyheight[key_index] = -1;
                        }
                        if (key_index > 41 && key_index < 44) {
                            panellabels[0].keywidth[key_index] = -1;
                            panellabels[0].keyheight[key_index] = -1;
                        }
                        if (key_index > 33 && key_index < 38) {
                            panellabels[0].keywidth[key_index] = 14;
                            panellabels[0].keyheight[key_index] = 6;
                        }
                        if (key_index == 38) {
                            panellabels[0].keywidth[key_index] = 13;
                            panellabels[0].keyheight[key_index] = 13;
                        }
                        if (key_index == 39) {
                            panellabels[0].keywidth[key_index] = 9;
                            panellabels[0].keyheight[key_index] = 9;
                        }
                        if (key_index == 40) {
                            panellabels[0].keywidth[key_index] = 10;
                            panellabels[0].keyheight[key_index] = 10;
                        }
                        if (key_index == 41) {
                            panellabels[0].keywidth[key_index] = 13;
                            panellabels[0].keyheight[key_index] = 13;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds dsize in keynames by linear search and copies the entry at the same position in
        /// keywidths and keyheights. The first match wins. An unknown name leaves the key's size
        /// unchanged, so all three lists must line up by index.
        /// </summary>
        private void SetKeySize(string dsize, int keynum) {
            for (int i = 0; i < keynames.Count; i++) {
                if (keynames[i] == dsize) {
                    // Values pass through Convert.ToInt32, so whole numbers are stored even though
                    // the target arrays hold doubles.
                    panellabels[0].keywidth[keynum] = Convert.ToInt32(keywidths[i]);
                    panellabels[0].keyheight[keynum] = Convert.ToInt32(keyheights[i]);
                    break;
                }
            }
        }

        /// <summary>
        /// Re-runs the grouping size pass from ReadLegendFile for unlabelled keys, with two
        /// differences. A group with no main key is not dissolved, so its keys get no size. The
        /// main key's own labelexisits flag is not checked, so a labelled main key can be resized
        /// through an unlabelled member.
        /// </summary>
        private void SetKeySizes() {
            for (int key_index = 0; key_index < xd.XKControl.XKbutton.Count; key_index++) {
                if (panellabels[0].labelexisits[key_index] == false) {
                    int main_key = -1;
                    string pattern = @"-(m[0-9]+)";
                    System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(xd.XKControl.XKbutton[key_index].MultiKey, pattern);
                    string dsize = "Standard Single";
                    if (m.Success) {
                        List<int> keylist = new List<int>();
                        string groupTag = m.Groups[1].Value;
                        for (int i = 0; i < xd.XKControl.XKbutton.Count; i++) {
                            if (System.Text.RegularExpressions.Regex.IsMatch(xd.XKControl.XKbutton[i].MultiKey, groupTag + "m-")) {
                                main_key = i;
                                keylist.Add(i);
                            }
                            else {
                                if (System.Text.RegularExpressions.Regex.IsMatch(xd.XKControl.XKbutton[i].MultiKey, groupTag + "-")) {
                                    keylist.Add(i);
                                }
                            }
                        }
                        if (keylist.Count == 4) { dsize = "Standard Quad"; }
                        if (keylist.Count == 2) {
                            if (Math.Abs(keylist[1] - keylist[0]) == 1) { dsize = "Standard Tall"; }
                            else { dsize = "Standard Wide"; }
                        }
                    }
                    else {
                        main_key = key_index;
                    }
                    // main_key is -1 only for a group whose tag has no matching main key.
                    if (main_key != -1) {
                        SetKeySize(dsize, main_key);
                    }
                }
            }
        }

        /// <summary>
        /// Parses three comma-separated integers in the order red, blue, green: the second field is
        /// used as blue and the third as green. "255,0,128" gives R 255, G 128, B 0. Everything
        /// after the second comma forms the third field.
        /// </summary>
        private Color ColorFromRGB(string rgb) {
            string red, green, blue;
            if (rgb == "") { return Color.Transparent; }
            int COLORpos = rgb.IndexOf(",");
            red = rgb.Substring(0, COLORpos);
            rgb = rgb.Remove(0, COLORpos + 1);
            COLORpos = rgb.IndexOf(",");
            blue = rgb.Substring(0, COLORpos);
            rgb = rgb.Remove(0, COLORpos + 1);
            green = rgb;
            // With three arguments FromArgb gives alpha 255. Each component must be 0 to 255, or
            // FromArgb throws ArgumentException.
            return Color.FromArgb(Convert.ToInt32(red), Convert.ToInt32(green), Convert.ToInt32(blue));
        }

        /// <summary>
        /// The comma count chooses the format. Two commas mean "Family,size,style" and three mean
        /// "Family,whole,fraction,style"; any other count returns Arial 8 Regular. The style is an
        /// integer cast to FontStyle flags (1 Bold, 2 Italic, 4 Underline, 8 Strikeout, summed), so
        /// 3 is bold italic.
        /// </summary>
        private Font FontFromString(string keyval) {
            Font returnfont = new Font("Arial", 8, FontStyle.Regular);
            float size = 8.0F;
            int numcommas = 0;
            string tmpstr = keyval;
            // Counts commas by dropping one leading character per pass until the copy is empty.
            while (tmpstr != "") {
                if (tmpstr.Substring(0, 1) == ",") { numcommas++; }
                tmpstr = tmpstr.Remove(0, 1);
            }
            if (numcommas == 2) {
                int COMMApos = keyval.IndexOf(",");
                string Familyvalue = keyval.Substring(0, COMMApos);
                keyval = keyval.Remove(0, COMMApos + 1);
                COMMApos = keyval.IndexOf(",");
                string fsize = keyval.Substring(0, COMMApos);
                keyval = keyval.Remove(0, COMMApos + 1);
                // A size with "." is rebuilt arithmetically rather than parsed as a decimal.
                // "8.25" gives 8 + 25/10^2 = 8.25. Because the digit count keeps leading zeros,
                // "8.05" gives 8 + 5/100 = 8.05.
                COMMApos = fsize.IndexOf(".");
                if (COMMApos != -1) {
                    int sizeint = Convert.ToInt32(fsize.Substring(0, COMMApos));
                    fsize = fsize.Remove(0, COMMApos + 1);
                    int sizefrac = Convert.ToInt32(fsize);
                    int numdigits = fsize.Length;
                    double dsize = sizefrac / (Math.Pow(10, numdigits));
                    size = sizeint + (float)dsize;
                }
                else {
                    // A size without "." is converted whole, so "9" gives 9.
                    size = (float)Convert.ToDouble(fsize);
                }
                COMMApos = keyval.IndexOf(",");
                FontStyle fontstyle = (FontStyle)Convert.ToInt32(keyval);
                return new Font(Familyvalue, size, fontstyle);
            }
            // In the three-comma form the fraction is its own field. "Arial,8,25,1" gives Arial
            // 8.25 bold, using the same 25/10^2 arithmetic.
            if (numcommas == 3) {
                int COMMApos = keyval.IndexOf(",");
                string Familyvalue = keyval.Substring(0, COMMApos);
                keyval = keyval.Remove(0, COMMApos + 1);
                COMMApos = keyval.IndexOf(",");
                int sizeint = Convert.ToInt32(keyval.Substring(0, COMMApos));
                keyval = keyval.Remove(0, COMMApos + 1);
                COMMApos = keyval.IndexOf(",");
                int sizefrac = Convert.ToInt32(keyval.Substring(0, COMMApos));
                int numdigits = keyval.Substring(0, COMMApos).Length;
                keyval = keyval.Remove(0, COMMApos + 1);
                double dsize = sizefrac / (Math.Pow(10, numdigits));
                size = sizeint + (float)dsize;
                COMMApos = keyval.IndexOf(",");
                FontStyle fontstyle = (FontStyle)Convert.ToInt32(keyval);
                return new Font(Familyvalue, size, fontstyle);
            }
            return returnfont;
        }

        /// <summary>
        /// Opens the current script's folder, or the folder holding MyScriptsPath when no device is
        /// loaded.
        /// </summary>
        private void OpenMyScriptstoolStripMenuItem_Click(object sender, EventArgs e) {
            if (xd == null) {
                OpenFolder(Path.GetDirectoryName(MWLib.MW.MyScriptsPath));
            }
            else {
                OpenFolder(Path.GetDirectoryName(xd.ScriptPath));
            }
        }

        /// <summary>
        /// An index of -1 reallocates every per-key array for the loaded device and resets all
        /// keys. Any other index resets only that key, in arrays that must already exist. Either
        /// way the single entry of currentpanellabel is reset too.
        /// </summary>
        private void ClearOutLegends(int indx) {
            if (xd == null) {
                return;
            }

            // firstkey and lastkey form a half-open range, so the default case resets exactly key
            // indx.
            int howmany = 1;
            int firstkey = indx;
            int lastkey = indx + 1;
            if (indx == -1) {
                firstkey = 0;
                howmany = xd.XKControl.XKbutton.Count;
                lastkey = howmany;
                // Fresh arrays are sized to the current button count, which the range test and
                // loops in ReadLegendFile rely on.
                printpanellayouts = new PANEL_LAYOUTS[1];
                printpanellayouts[0].height = new float[howmany];
                printpanellayouts[0].width = new float[howmany];
                printpanellayouts[0].top = new float[howmany];
                printpanellayouts[0].left = new float[howmany];
                printpanellayouts[0].landscape = false;
                panellabels = new PANEL_LABELS[1];
                panellabels[0].labelexisits = new bool[howmany];
                panellabels[0].lines = new string[3, howmany];
                panellabels[0].defaultcaption = new string[howmany];
                panellabels[0].bordercolor = new Color[howmany];
                panellabels[0].bkgcolor = new Color[howmany];
                panellabels[0].penwidth = new int[howmany];

                panellabels[0].fonts = new Font[3, howmany];
                panellabels[0].textcolors = new Color[3, howmany];
                panellabels[0].alignments = new ContentAlignment[3, howmany];
                panellabels[0].numlines = new int[howmany];
                panellabels[0].rawimage = new Image[howmany];
                panellabels[0].imagepath = new string[howmany];
                panellabels[0].stretch = new bool[howmany];
                panellabels[0].square = new bool[howmany];
                panellabels[0].coverage = new int[howmany];
                panellabels[0].buttonname = new string[howmany];
                panellabels[0].keywidth = new double[howmany];
                panellabels[0].keyheight = new double[howmany];
                panellabels[0].keyname = new string[howmany];
                panellabels[0].applyimage = new bool[howmany];

                // currentpanellabel mirrors the panellabels fields but always holds a single
                // entry.
                currentpanellabel = new PANEL_LABELS[1];
                currentpanellabel[0].labelexisits = new bool[1];
                currentpanellabel[0].lines = new string[3, 1];
                currentpanellabel[0].defaultcaption = new string[1];
                currentpanellabel[0].bordercolor = new Color[1];
                currentpanellabel[0].bkgcolor = new Color[1];
                currentpanellabel[0].penwidth = new int[1];

                currentpanellabel[0].fonts = new Font[3, 1];
                currentpanellabel[0].textcolors = new Color[3, 1];
                currentpanellabel[0].alignments = new ContentAlignment[3, 1];
                currentpanellabel[0].rawimage = new Image[1];
                currentpanellabel[0].numlines = new int[1];
                currentpanellabel[0].imagepath = new string[1];
                currentpanellabel[0].stretch = new bool[1];
                currentpanellabel[0].square = new bool[1];
                currentpanellabel[0].coverage = new int[1];
                currentpanellabel[0].buttonname = new string[1];
                currentpanellabel[0].keywidth = new double[1];
                currentpanellabel[0].keyheight = new double[1];
                currentpanellabel[0].keyname = new string[1];
                currentpanellabel[0].applyimage = new bool[1];
            }

            for (int lcounter = firstkey; lcounter < lastkey; lcounter++) {
                // Layout position and size are reset to -1.
                printpanellayouts[0].height[lcounter] = -1;
                printpanellayouts[0].width[lcounter] = -1;
                printpanellayouts[0].top[lcounter] = -1;
                printpanellayouts[0].left[lcounter] = -1;

                panellabels[0].labelexisits[lcounter] = false;
                panellabels[0].lines[0, lcounter] = "";
                panellabels[0].lines[1, lcounter] = "";
                panellabels[0].defaultcaption[lcounter] = "";
                panellabels[0].lines[2, lcounter] = "";
                panellabels[0].bordercolor[lcounter] = Color.Black;
                panellabels[0].bkgcolor[lcounter] = Color.Transparent;
                panellabels[0].penwidth[lcounter] = 0;

                panellabels[0].fonts[0, lcounter] = new Font("Arial", 8);
                panellabels[0].fonts[1, lcounter] = new Font("Arial", 8);
                panellabels[0].fonts[2, lcounter] = new Font("Arial", 8);
                (panellabels[0].textcolors[0, lcounter]) = Color.Black;
                (panellabels[0].textcolors[1, lcounter]) = Color.Black;
                (panellabels[0].textcolors[2, lcounter]) = Color.Black;
                panellabels[0].alignments[0, lcounter] = ContentAlignment.TopCenter;
                panellabels[0].alignments[1, lcounter] = ContentAlignment.MiddleCenter;
                panellabels[0].alignments[2, lcounter] = ContentAlignment.BottomCenter;
                panellabels[0].numlines[lcounter] = 2;
                panellabels[0].imagepath[lcounter] = "";
                panellabels[0].rawimage[lcounter] = null;
                panellabels[0].stretch[lcounter] = true;
                panellabels[0].square[lcounter] = false;
                panellabels[0].coverage[lcounter] = 100;
                // The button name defaults to the device button's own Name.
                panellabels[0].buttonname[lcounter] = xd.XKControl.XKbutton[lcounter].Name;

                // The default size and size name come from the first entries of keywidths,
                // keyheights and keynames, so those lists must not be empty.
                panellabels[0].keywidth[lcounter] = Convert.ToInt32(keywidths[0]);
                panellabels[0].keyheight[lcounter] = Convert.ToInt32(keyheights[0]);
                panellabels[0].keyname[lcounter] = keynames[0];
                panellabels[0].applyimage[lcounter] = true;

            }
            // This loop runs once per call, even when only one other key was reset. It takes
            // button 0's name, so the device must have at least one button.
            for (int indexnum = 0; indexnum < 1; indexnum++) {
                currentpanellabel[0].labelexisits[indexnum] = false;
                currentpanellabel[0].lines[0, indexnum] = "";
                currentpanellabel[0].lines[1, indexnum] = "";
                currentpanellabel[0].lines[2, indexnum] = "";
                currentpanellabel[0].defaultcaption[indexnum] = "";
                currentpanellabel[0].bordercolor[indexnum] = Color.Black;
                currentpanellabel[0].bkgcolor[indexnum] = Color.Transparent;
                currentpanellabel[0].penwidth[indexnum] = 0;

                currentpanellabel[0].fonts[0, indexnum] = new Font("Arial", 8);
                currentpanellabel[0].fonts[1, indexnum] = new Font("Arial", 8);
                currentpanellabel[0].fonts[2, indexnum] = new Font("Arial", 8);
                (currentpanellabel[0].textcolors[0, indexnum]) = Color.Black;
                (currentpanellabel[0].textcolors[1, indexnum]) = Color.Black;
                (currentpanellabel[0].textcolors[2, indexnum]) = Color.Black;
                currentpanellabel[0].alignments[0, indexnum] = ContentAlignment.TopCenter;
                currentpanellabel[0].alignments[1, indexnum] = ContentAlignment.MiddleCenter;
                currentpanellabel[0].alignments[2, indexnum] = ContentAlignment.BottomCenter;
                currentpanellabel[0].numlines[indexnum] = 2;
                currentpanellabel[0].imagepath[indexnum] = "";
                currentpanellabel[0].rawimage[indexnum] = null;
                currentpanellabel[0].stretch[indexnum] = true;
                currentpanellabel[0].square[indexnum] = false;
                currentpanellabel[0].coverage[indexnum] = 100;
                currentpanellabel[0].buttonname[indexnum] = xd.XKControl.XKbutton[indexnum].Name;

                currentpanellabel[0].keywidth[indexnum] = Convert.ToInt32(keywidths[0]);
                currentpanellabel[0].keyheight[indexnum] = Convert.ToInt32(keyheights[0]);
                currentpanellabel[0].keyname[indexnum] = keynames[0];
                currentpanellabel[0].applyimage[indexnum] = true;
            }
        }

        private void FillDefaultLegendLines(int indx) {

        }

        /// <summary>
        /// Builds a name from the product and unit ids, e.g. PID 5 and UID 2 give
        /// "&lt;script folder&gt;\Legends_5_2.lgd". Returns "" when no device is loaded.
        /// </summary>
        private string GetLegendFilename() {
            if (xd == null) { return ""; }
            // Unlike the default name in ReadLegendFile, which comes from the script's file name,
            // this name is built from PID and UID.
            return Path.GetDirectoryName(xd.ScriptPath) + "\\Legends_" + xd.PID + "_" + xd.UID + ".lgd";
        }

    }
}
