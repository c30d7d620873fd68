/*
 * Turns a button's software-switch and hardware-switch macros into script lines and splices them
 * into that button's case section of the device script. ConstructScript removes the old case body
 * and builds a skeleton of If / Else If / End If lines tagged with [MWTAG..] markers (layer
 * checks, app checks, press/release blocks), with [HWTAG..] marker lines for hardware layers and
 * states placed above them. PopulateSkeleton then renders each macro through FormCoreMacro, finds
 * its insertion point with the LocateScope methods and inserts it there. The marker texts are the
 * contract between the builders and the locators: a locator searches for the exact text a builder
 * wrote, so the two must change together. Hardware macros also get a hex encoding per element
 * through BuildMacroHex, and an overlong Release macro sets TooLong, which the save handler reads.
 */
namespace MW3g
{
    using ControlLib;
    using MWLib;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    public partial class FormMain : Form
    {
        #region Script Compose
        /// <summary>
        /// Adds the layer-check frame to skeleton based on which layers LayerApps holds. Closing
        /// lines are added first, then the If and Else If headers are inserted at the top. Example:
        /// named layers A and B plus the default layer give If A, Else If B, Else, End If. A lone
        /// default layer adds nothing. Named layers without the default layer get If ... End If
        /// with no Else. ConstructScript later inserts each layer's app frame right after its
        /// header.
        /// </summary>
        private void FormSkeletonLayer(ref List<string> skeleton, SortedList<Layer, List<App>> LayerApps)
        {
            // Without the default layer there is no Else branch, only a closing End If whenever
            // any named layer exists.
            if (!LayerApps.ContainsKey(Scope.LayerDefault_SW))
            {
                if (LayerApps.Keys.Count() >= 1)
                {
                    skeleton.Add("End If 'End Layer Check [/MWTAG16]".AddTabTo(3));
                }
            }
            else
            {
                // With the default layer present, an Else branch is needed only when at least one
                // named layer exists besides it.
                if (LayerApps.Keys.Count() >= 2)
                {
                    skeleton.Add("Else 'Layer Check          [MWTAG16]".AddTabTo(3));
                    skeleton.Add("End If 'End Layer Check [/MWTAG16]".AddTabTo(3));
                }
            }

            int firstNamedLayer = -1;
            for (int i = 0; i < LayerApps.Count(); i++)
            {
                // The default layer is recognised by DisplayName here, while ContainsKey above
                // uses the sorted list's own key comparison.
                if (!LayerApps.Keys[i].DisplayName.Equals(Scope.LayerDefault_SW.DisplayName))
                {
                    if (firstNamedLayer == -1)
                    {
                        skeleton.Insert(0, ("If " + LayerApps.Keys[i].VarName + " = 1 'Layer Check [MWTAG16]").AddTabTo(3));
                        firstNamedLayer = i;
                    }
                    else
                    {
                        // Each further named layer is inserted at position 1, directly below the
                        // first If. From the third named layer on, the Else If lines therefore
                        // appear in reverse key order: A, B, C give If A, Else If C, Else If B.
                        skeleton.Insert(1, ("Else If " + LayerApps.Keys[i].VarName + " = 1 'Layer Check [MWTAG16]").AddTabTo(3));
                    }
                }
            }
        }

        /// <summary>
        /// Builds and returns the app-check frame for one layer's apps, with a press/release block
        /// in each app branch. The indent is 4 inside a layer block and 3 at top level, and the
        /// blocks sit one tab deeper when they are wrapped in app checks. Example: notepad plus the
        /// default app give If AppName = "notepad", press/release block, Else, press/release block,
        /// End If.
        /// </summary>
        private List<string> FormSkeletonApp(List<App> apps, bool inLayerBlock)
        {
            int tabcnt = -1;
            if (inLayerBlock)
                tabcnt = 4;
            else
                tabcnt = 3;

            List<string> skeleton = new List<string>();
            // Without the default app, named apps close with End If and get no Else. An empty list
            // yields an empty frame.
            if (!apps.Contains(Scope.AppDefault_SW))
            {
                if (apps.Count() >= 1)
                {
                    skeleton.Add("End If 'End App Check    [/MWTAG15]".AddTabTo(tabcnt));
                }
            }
            else
            {
                if (apps.Count() >= 2)
                {
                    skeleton.Add("Else 'App Check          [MWTAG15]".AddTabTo(tabcnt));
                    skeleton.AddRange(GetPressReleaseBlock(tabcnt + 1));
                    skeleton.Add("End If 'End App Check    [/MWTAG15]".AddTabTo(tabcnt));                    
                }
                else
                {
                    // With only the default app there is no app check at all, just one
                    // press/release block at the frame's own indent.
                    skeleton.AddRange(GetPressReleaseBlock(tabcnt));
                }
            }

            int cnt = 0;
            for (int i = 0; i < apps.Count(); i++)
            {
                // The default app is skipped by ProcessName here, while Contains above relies on
                // App equality.
                if (!apps[i].ProcessName.Equals(Scope.AppDefault_SW.ProcessName))
                {
                    if (cnt == 0)
                    {
                        skeleton.Insert(cnt, ("If AppName = \"" + apps[i].ProcessName + "\" 'App Check [MWTAG15]").AddTabTo(tabcnt));                        
                        skeleton.InsertRange(cnt + 1, GetPressReleaseBlock(tabcnt + 1));
                        // Adds 4 for the header plus the three press/release lines, so the next
                        // Else If lands after this branch and apps keep their list order.
                        cnt += 4;
                    }
                    else
                    {
                        skeleton.Insert(cnt, ("Else If AppName = \"" + apps[i].ProcessName + "\" 'App Check [MWTAG15]").AddTabTo(tabcnt));
                        skeleton.InsertRange(cnt + 1, GetPressReleaseBlock(tabcnt + 1));
                        cnt += 4;
                    }
                }
            }
            return skeleton;
        }

        /// <summary>
        /// The Pressed line carries MWTAG10 and the Released line MWTAG11. The software locator
        /// inserts macro code right after these lines.
        /// </summary>
        private List<string> GetPressReleaseBlock(int tabCnt)
        {
            return new List<string>()
            {
                "If State 'Pressed          [MWTAG10]".AddTabTo(tabCnt),
                "Else 'Released             [MWTAG11]".AddTabTo(tabCnt),
                "End If 'Press-Release      [/MWTAG10/MWTAG11]".AddTabTo(tabCnt)
            };
        }

        /// <summary>
        /// Appends the script lines for one macro element to core. Element kinds are tested in a
        /// fixed order: keycapture, text, shortcut, scriplet, then custom lines. Only the first
        /// kind that applies is used, and an element matching none adds nothing. Most kinds are
        /// wrapped in opening and closing comment lines built from Description. swmode is passed on
        /// to scan-code and scriplet building.
        /// </summary>
        private void FormCoreMacro(MacroElement _me, MacroState _mstate, ref List<string> core, bool swmode)
        {
            // keycapture is for both hardswitch and softswitch macros
            if (_me.isKeycaptureMacro)
            {
                string kc = "'<" + _me.Description + ">";
                core.Add(kc);
                core.Add(BuildScanCodeStr(_me.ScanCodes, swmode));                
                kc = "'</" + _me.Description + ">";
                core.Add(kc);
                return;
            }

            if (_me.isTextMacro)
            {
                // Text macros use the truncated description in their tags, while the other kinds
                // use it whole.
                core.Add("'<" + _me.Description.TruncateTag() + ">");
                core.Add("MW3.sendUnicodeString(\"" + _me.Text + "\")");
                core.Add("'</" + _me.Description.TruncateTag() + ">");
                return;
            }

            if (_me.isShortcutMacro)
            {
                core.Add("'" + "<" + _me.Description + ">");
                if (string.IsNullOrEmpty(_me.URL))
                {
                    // A shortcut without a URL runs its path with an empty argument string.
                    core.Add("MW3.RunApp(\"" + _me.ShortcutPath + "\",\"\")");
                }
                else
                {
                    // The browser path is wrapped in quotes unless it already starts with one.
                    if (!_me.WebBrowser.StartsWith("\""))
                        _me.WebBrowser = "\"" + _me.WebBrowser + "\"";
                    // The quoted browser path is written back to the element, so a later rebuild
                    // sees the leading quote and does not wrap it again.
                    core.Add("MW3.RunApp(" + _me.WebBrowser + ",\"" + _me.URL + "\")");
                }
                core.Add("'" + "</" + _me.Description + ">");
                return;
            }

            if (_me.Scriplet != null)
            {
                // Scriplet code comes wholly from GetScripletCode; no tag lines are added here.
                core.AddRange(GetScripletCode(_me, _mstate, swmode));
                return;
            }

            if (_me.CustomMacro.Count > 0)
            {
                core.Add("'" + "<" + _me.Description + ">");
                for (int i = 0; i < _me.CustomMacro.Count; i++)
                {
                    // Custom lines are copied verbatim, in order.
                    core.Add(_me.CustomMacro[i]);
                }
                core.Add("'" + "</" + _me.Description + ">");
            }
        }

        /// <summary>
        /// Given a MacroState, return the index corresponding to that state
        /// in this skeleton Scheme.
        /// </summary>
        private void LocateScopeInSkeleton_HW(List<string> skeleton, Layer L, MacroState MS, ref int index, ref int tabcnt)
        {
            // Finds the hardware layer marker for L, then the first Press or Release marker at or
            // after it. The index returned is the line just below that marker. Because each macro
            // is inserted directly below its marker, a later macro for the same scope ends up
            // above the ones inserted before it.
            int layerMarkerIndex = skeleton.FindIndex(0, new stringMatcher('\'' + L.DisplayName + '\t' + "[HWTAG1]").Match);

            if (layerMarkerIndex > -1)
            {
                if(MS == MacroState.Press)
                    index = skeleton.FindIndex(layerMarkerIndex, new stringMatcher("[HWTAG2]").Match);
                else
                    index = skeleton.FindIndex(layerMarkerIndex, new stringMatcher("[HWTAG3]").Match);
            }
            // The depth is taken from the marker line, so the inserted code is indented one level
            // deeper than its marker.
            tabcnt = skeleton[index].CountTabsStr() + 1;
            index = index + 1;
        }

        /// <summary>
        /// Finds where a software macro for layer L, app A and state MS belongs. Whether any layer
        /// (MWTAG16) or app (MWTAG15) lines exist decides which headers are searched. layerIndex
        /// and appIndex then pick the line from which the first Pressed (MWTAG10) or Released
        /// (MWTAG11) marker is sought. The results come back as in the hardware locator: index is
        /// the line below the marker, and tabcnt is one tab deeper than that marker.
        /// </summary>
        private void LocateScopeInSkeleton_SW(List<string> skeleton, Layer L, App A, MacroState MS, ref int index, ref int tabcnt)
        {
            int hasLayerBlock = skeleton.Count(p => p.Contains("[MWTAG16]"));
            int hasAppBlock = skeleton.Count(p => p.Contains("[MWTAG15]"));           
                        
            int layerIndex = -1;
            int appIndex = -1;

            // try to get layer index
            if (hasLayerBlock > 0)
            {
                if (hasAppBlock > 0)
                {
                    if (L.VarName == Scope.LayerDefault_SW.VarName) // "default to default" path
                    {
                        // The default layer is the Else branch, so its app checks are searched
                        // from that line onward.
                        layerIndex = skeleton.FindIndex(0, new stringMatcher("Else 'Layer Check          [MWTAG16]").Match);

                        if (A.ProcessName == Scope.AppDefault_SW.ProcessName)
                            appIndex = skeleton.FindIndex(layerIndex, new stringMatcher("Else 'App Check          [MWTAG15]").Match);
                        else
                            appIndex = skeleton.FindIndex(layerIndex, new stringMatcher(A.ProcessName + "\" 'App Check [MWTAG15]").Match);
                    }
                    else // "named layour to named layout" path
                    {
                        // A named layer's header is found by VarName. The position of the default
                        // layer's Else bounds the range this layer covers.
                        layerIndex = skeleton.FindIndex(0, new stringMatcher(L.VarName + " = 1 'Layer Check [MWTAG16]").Match);
                        int defaultLayerIndex = skeleton.FindIndex(0, new stringMatcher("Else 'Layer Check          [MWTAG16]").Match);

                        if (A.ProcessName == Scope.AppDefault_SW.ProcessName)
                        {
                            appIndex = skeleton.FindIndex(layerIndex, new stringMatcher("Else 'App Check          [MWTAG15]").Match);
                            
                            // An application default scope was selected which doesn't exist in this layer
                            // but exists in the default layer.  Therefore, it's not cased inside this layer
                            // so just set this macro to nothing to be scoped to the apps in the default
                            // layer. Without a default layer there is no such Else line.
                            if (defaultLayerIndex > -1 && appIndex > defaultLayerIndex) appIndex = -1;
                        }
                        else
                            appIndex = skeleton.FindIndex(layerIndex, new stringMatcher(A.ProcessName + "\" 'App Check [MWTAG15]").Match);
                    }
                }
                else // "named layer to functional application"
                {
                    // When there are layers but no app checks, the layer header alone decides the
                    // scope.
                    if (L.VarName == Scope.LayerDefault_SW.VarName)
                        layerIndex = skeleton.FindIndex(0, new stringMatcher("Else 'Layer Check          [MWTAG16]").Match);
                    else
                        layerIndex = skeleton.FindIndex(0, new stringMatcher(L.VarName + " = 1 'Layer Check [MWTAG16]").Match);
                }
            }
            else
            {
                // probably only ever one layer and some applications scoped
                if (hasAppBlock > 0)
                {
                    // When there are app checks but no layers, searches start at the top of the
                    // skeleton.
                    if (A.ProcessName == Scope.AppDefault_SW.ProcessName)
                        appIndex = skeleton.FindIndex(0, new stringMatcher("Else 'App Check          [MWTAG15]").Match);
                    else
                        appIndex = skeleton.FindIndex(0, new stringMatcher(A.ProcessName + "\" 'App Check [MWTAG15]").Match);
                }                
            }

            // When neither index is set, the first Pressed or Released marker in the whole
            // skeleton is used. Hardware marker lines carry only HWTAG tags, so they are never
            // matched here.
            if (layerIndex == -1 && appIndex == -1) // a static script
            {
                if (MS == MacroState.Press)
                    index = skeleton.FindIndex(0, new stringMatcher("[MWTAG10]").Match);
                else
                    index = skeleton.FindIndex(0, new stringMatcher("[MWTAG11]").Match);                
            }

            if (layerIndex > -1 && appIndex == -1)
            {
                // scope to layer only and not app
                if (MS == MacroState.Press)
                    index = skeleton.FindIndex(layerIndex, new stringMatcher("[MWTAG10]").Match);
                else
                    index = skeleton.FindIndex(layerIndex, new stringMatcher("[MWTAG11]").Match);
            }

            if (layerIndex == -1 && appIndex > -1)
            {
                // scope to app only
                if (MS == MacroState.Press)
                    index = skeleton.FindIndex(appIndex, new stringMatcher("[MWTAG10]").Match);
                else
                    index = skeleton.FindIndex(appIndex, new stringMatcher("[MWTAG11]").Match);
            }

            // When both are found, the app header already lies inside the layer, so the search
            // starts from it.
            if (layerIndex > -1 && appIndex > -1)
            {
                //scope to layer and app
                if (MS == MacroState.Press)
                    index = skeleton.FindIndex(appIndex, new stringMatcher("[MWTAG10]").Match);
                else
                    index = skeleton.FindIndex(appIndex, new stringMatcher("[MWTAG11]").Match);
            }
            tabcnt = skeleton[index].CountTabsStr() + 1;
            index = index + 1;
        }

        /// <summary>
        /// Rebuilds the case section for xkbt.CID in xd.ScriptSource from the button's macros. The
        /// old case body is removed and a skeleton is built: first the software layer/app frame,
        /// then the hardware markers on top of it. PopulateSkeleton fills the skeleton, which is
        /// then inserted below the case line. Restricted and blocked flags are appended to that
        /// case line. Nothing happens when xd is null.
        /// </summary>
        private void ConstructScript(ref XKButton xkbt)
        {
            if (xd == null)
                return;

            ImageMap.MacroExists(xkbt.MacroSW);
            ImageMap.MacroExists(xkbt.MacroHW_scr);

            List<string> orgScript = Util.SplitScrLines(xd.ScriptSource);

            int cid_start = -1;
            int keycase_end = -1;
            // cid_start is the case line for this CID and keycase_end the last line of its body.
            MW.UpdateSectionIndexes(null, xd, orgScript, (int)xkbt.CID, ref cid_start, ref keycase_end);

            orgScript.RemoveRange(cid_start + 1, keycase_end - cid_start);
            // The indexes are recomputed because the removal shifted every line after the case
            // line.
            MW.UpdateSectionIndexes(null, xd, orgScript, (int)xkbt.CID, ref cid_start, ref keycase_end);

            SortedList<Layer, List<App>> LayerApps = new SortedList<Layer, List<App>>();
            SortedList<Layer, List<MacroState>> LayerStates = new SortedList<Layer, List<MacroState>>();
            List<string> skeleton = new List<string>();

            // Prepare a skeleton scheme for pressing all macros
            foreach (Macro m in xkbt.MacroSW)
            {
                // Layer keys are created first, so every software macro's layer has an app list
                // before apps are added below.
                if (!LayerApps.ContainsKey(m.Layer))
                    LayerApps.Add(m.Layer, new List<App>());
            }

            if (xkbt.MacroHW_scr != null)
            {
                foreach (Macro m in xkbt.MacroHW_scr)
                {
                    // States are collected per layer without removing duplicates, so two Press
                    // macros on one layer produce two Press markers.
                    if (!LayerStates.ContainsKey(m.Layer))
                        LayerStates.Add(m.Layer, new List<MacroState>() { m.MacroState });
                    else
                        LayerStates[m.Layer].Add(m.MacroState);
                }
            }

            foreach (Macro m in xkbt.MacroSW)
            {
                // Each app is listed once per layer, in first-seen order.
                if (!LayerApps[m.Layer].Contains(m.App))
                {
                    LayerApps[m.Layer].Add(m.App);
                }
            }

            // Based on the layers formulate a skeleton of how the segment will look.            
            #region Create an Application Switching Skeleton
            FormSkeletonLayer(ref skeleton, LayerApps);

            foreach (KeyValuePair<Layer, List<App>> kvp in LayerApps)
            {
                // When named layers exist, the default layer's apps go under the Else branch. On
                // its own the default layer has no frame, so its apps are appended at top-level
                // indent.
                if (kvp.Key.DisplayName.Equals(Scope.LayerDefault_SW.DisplayName))
                {
                    int targetIndex = skeleton.FindIndex(0, new stringMatcher("Else 'Layer Check          [MWTAG16]").Match);
                    if (targetIndex >= 0)
                    {
                        skeleton.InsertRange(targetIndex + 1, FormSkeletonApp(kvp.Value, true));
                    }
                    else
                    {
                        skeleton.AddRange(FormSkeletonApp(kvp.Value, false));
                    }
                }
                else
                {
                    // A named layer's app frame is inserted right after its If or Else If header.
                    int targetIndex = skeleton.FindIndex(0, new stringMatcher(kvp.Key.VarName + " = 1 'Layer Check [MWTAG16]").Match);
                    if (targetIndex >= 0)
                    {
                        skeleton.InsertRange(targetIndex + 1, FormSkeletonApp(kvp.Value, true));
                    }
                }
            }

            //If there are no layers added by user, no defaults or layer specific.
            if (skeleton.Count() == 0)
            {
                // The skeleton is empty only when there are no software macros. A bare
                // press/release block is added so there is always a Pressed and Released pair.
                skeleton.AddRange(GetPressReleaseBlock(3));
            }
            #endregion

            #region Create a Hardswitch Scheme
            // The hardware markers are added after the software frame is complete. They use only
            // HWTAG tags, so they do not disturb the software searches.
            int hwInsertAt = 0;

            foreach (KeyValuePair<Layer, List<MacroState>> kvp in LayerStates)
            {
                // Hardware markers go at the top, in layer order, ahead of the software skeleton.
                // hwInsertAt moves forward so the layer marker is followed by its state markers.
                skeleton.Insert(hwInsertAt++, (kvp.Key.DisplayName + '\t' + "[HWTAG1]").AddTabTo(2, true));
                foreach (MacroState ms in kvp.Value)
                {
                    if (ms == MacroState.Press)
                    {
                        skeleton.Insert(hwInsertAt++, ("Press" + '\t' + "[HWTAG2]").AddTabTo(2, true));
                    }
                    else if (ms == MacroState.Release)
                    {
                        skeleton.Insert(hwInsertAt++, (ms.ToString() + '\t' + "[HWTAG3]").AddTabTo(2, true));
                    }
                }
            }
            #endregion

            // Software macros are placed first, then hardware ones. TooLong is reset at the start
            // of each call, so after both calls only the hardware pass decides its value.
            PopulateSkeleton(ref xkbt, ref skeleton, cid_start, true);
            PopulateSkeleton(ref xkbt, ref skeleton, cid_start, false);

            // activate the macros inside the switch case and update.
            orgScript.InsertRange(cid_start + 1, skeleton); 

            if (xkbt.Restricted)
            {
                // The case line is found by its "Case <CID>" text, and the flag is appended only
                // if it is not already there. The flag is only ever added here, never removed,
                // since the case line is kept across rebuilds.
                int caseIndex = orgScript.FindIndex(0, new stringMatcher("Case " + xkbt.CID.ToString()).Match);
                if (!Regex.IsMatch(orgScript[caseIndex], "-restricted-"))
                    orgScript[caseIndex] = orgScript[caseIndex].TrimEnd() + " -restricted-";
            }

            if (xkbt.Blocked)
            {
                int caseIndex = orgScript.FindIndex(0, new stringMatcher("Case " + xkbt.CID.ToString()).Match);
                if (!Regex.IsMatch(orgScript[caseIndex], "-blocked-"))
                    orgScript[caseIndex] = orgScript[caseIndex].TrimEnd() + " -blocked-";
            }
            
            // Writes the joined lines back as the device's script source.
            xd.ScriptSource = MW.ScriptLinesToString(orgScript);
        }

        /// <summary>
        /// Renders every macro of one kind into lines and inserts them into skeleton at the scope
        /// its locator finds. For hardware macros it also builds hex for each element into m.Hex
        /// and checks the length of Release macros. On the PI3_uCot type it also drops elements
        /// whose hex matches the password-entry pattern.
        /// </summary>
        private void PopulateSkeleton(ref XKButton xkbt, ref List<string> skeleton, int cid_start, bool isSWMacro)
        {
            List<Macro> MacrosToScript = isSWMacro ? xkbt.MacroSW : xkbt.MacroHW_scr;
            // The TooLong flag is read by MacroSavedEventHandler to decide whether the editor
            // window closes.
            TooLong = false;

            if (ImageMap.MacroExists(MacrosToScript))
            {
                foreach (Macro m in MacrosToScript)
                {
                    int cur_start = 0;
                    int cur_stop = 0;
                    string hex = String.Empty;
                    List<string> core = new List<string>();
                    int hex_start = 0;

                    for (int i = 0; i < m.MacroElements.Count(); i++)
                    {
                        FormCoreMacro(m.MacroElements[i], m.MacroState, ref core, isSWMacro);
                        // cur_start to cur_stop spans the core lines this element just added,
                        // which is the range BuildMacroHex converts.
                        cur_stop = core.Count();
                        if (!isSWMacro)
                        {
                            BuildMacroHex(m.MacroElements[i], core, ref hex, cur_start, cur_stop);
                            cur_start = cur_stop;
                            if (m.MacroState == MacroState.Release)
                            {
                                // The accumulated hex is split on spaces and the parts are
                                // counted; more than 255 parts triggers the warning. The check
                                // runs after every element, so once the limit is passed it repeats
                                // for each later element of that macro.
                                string[] HexArray = Regex.Split(hex, " ");
                                if (HexArray.Count() > 255)
                                {
                                    string msg = "The macro on the Release of the key is too long.  Click Pause and edit the Release macro.";
                                    MessageBox.Show(msg, "Release Macro Too Long");
                                    TooLong = true;
                                }
                            }
                            
                            if (xd.Type == (int)DeviceType.PI3_uCot)
                            {
                                // elementHex holds only the part this element appended, from
                                // hex_start to the end.
                                string elementHex = hex.Substring(hex_start, (hex.Length - hex_start));
                                if (elementHex.Length > 1)
                                {
                                    if ((elementHex.Substring(0, 2).ToUpper() == "FC") && (elementHex.Length > 8) && (elementHex.Substring(6, 2).ToUpper() == "FE")) //check for password entry
                                    {
                                        passwordmacro = true;
                                        MessageBox.Show("Error detected in macro. Macro not written. See error log.", "Error in macro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        Exception passerr = new Exception();
                                        passerr.Source = "Bad macro: " + elementHex + " Macroelement: " + m.MacroElements[i].Description.ToString() + " Element#: " + i.ToString();
                                        MWLib.ErrorLog.ErrorRoutine("1", passerr, true);
                                        // Removing the element shifts later elements down by one,
                                        // so i steps back to take the next one at this index.
                                        // hex is cut back so the bad bytes are dropped. The lines
                                        // already added to core are not removed.
                                        m.MacroElements.RemoveAt(i--);
                                        hex = hex.Substring(0, hex_start);
                                    }
                                }
                                else
                                {
                                    // An element that added fewer than two hex characters, for
                                    // example one that produced no lines, is reported as a failed
                                    // function but stays in the macro.
                                    MessageBox.Show("Error detected in function macro. See error log.", "Error in macro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    Exception functerr = new Exception();
                                    functerr.Source = "Bad function, scriptlet not loaded, Macroelement: " + m.MacroElements[i].Description.ToString() + " Element#: " + i.ToString();
                                    MWLib.ErrorLog.ErrorRoutine("1", functerr, true);
                                }
                            }
                            
                            // The next element's hex starts here. After a removal this equals the
                            // old hex_start.
                            hex_start = hex.Length;
                        }
                    }
                    // Software macros never add hex, so their Hex becomes an empty string.
                    m.Hex = hex.Trim();

                    int locatedIndex = -1;
                    int tabcnt = 0;
                    if (isSWMacro)    
                        LocateScopeInSkeleton_SW(skeleton, m.Layer, m.App, m.MacroState, ref locatedIndex, ref tabcnt);
                    else   
                        LocateScopeInSkeleton_HW(skeleton, m.Layer, m.MacroState, ref locatedIndex, ref tabcnt);
                    
                    // The core lines are indented to the located depth and inserted as one block.
                    skeleton.InsertRange(locatedIndex, core.AddTabTo(tabcnt));        
                }
            }
        }

        /// <summary>
        /// Appends the hex for one element to hex, choosing the encoder by element kind and device
        /// type. Keycapture elements are encoded from the element itself, and other elements from
        /// the core lines between start and stop. Device types other than PI3_uCot and MW2 add
        /// nothing.
        /// </summary>
        private void BuildMacroHex(MacroElement me, List<string> core, ref string hex, int start, int stop)
        {
            if (me.isKeycaptureMacro)
            {
                if (xd.Type == (int)DeviceType.PI3_uCot)
                {
                    MW.BuildMacroHex(me, ref hex);
                }
                else if (xd.Type == (int)DeviceType.MW2)
                {
                    MW.BuildMacroHexMWII(me, ref hex);
                }
            }
            else
            {
                if (xd.Type == (int)DeviceType.PI3_uCot)
                {
                    MW.HWMacroToHex(core, null, ref hex, start, stop, xd);
                }
                else if (xd.Type == (int)DeviceType.MW2)
                {
                    MW.HWMacroToHexMWII(core, null, ref hex, start, stop, xd);
                }                
            }
        }
        #endregion

        // New-style recording
        private static void MacroSavedEventHandler(object sender, EventArgs e)
        {
            // Saves through the sending program window, then closes it unless the build flagged a
            // Release macro as too long. In that case the window stays open and the flag is
            // cleared, so the next save starts fresh.
            ProgramInterfaces.iProgram program = (ProgramInterfaces.iProgram)sender;
            SaveMacros(program);

            if (fm.TooLong)
            {
                fm.TooLong = false;
                return;
            }
            else
                program.FormClose();
        }
    }
}
