/*
 * Exercises the editor's key operations by calling its private handlers through reflection on its
 * UI thread, on one editor that EditorFixture shares across this class. Each test gives keys
 * macros, legends or marks through the key menu, the Edit menu, the drop handler or
 * ConstructScript. It then reads the key's Case in the script file and the runtime's device to see
 * the change written and taken by the runtime. Run keeps the editor's script and the legend file
 * before a test and afterwards writes them back, updates the selected device and reloads it, so
 * the next test starts from the same script.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ControlLib;
using MW3g;
using MWLib;
using Button = System.Windows.Forms.Button;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The key jobs of the editor's layout, key menu and macro list, through their handlers, on the
	/// runtime's stub device; each test puts the script back as it was.
	/// </summary>
	public class EditorKeyTests : IClassFixture<EditorFixture>
	{
		/// <summary>
		/// The one editor of the fixture, shared by every test in this class.
		/// </summary>
		readonly Form editor;

		public EditorKeyTests(EditorFixture fixture)
		{
			editor = fixture.Editor;
		}

		static XKDevice RuntimeDevice
		{
			get { return MW.GetXKDevice(MW3r.FormMain.XKdevices, 1300, 1, true); }
		}

		object Call(string method, params object[] args)
		{
			// The method is found by name alone, so it must not be overloaded. editor.Invoke runs
			// it on the UI thread and hands back its result.
			MethodInfo m = typeof(FormMain).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
			return editor.Invoke(new Func<object>(() => m.Invoke(editor, args)));
		}

		T Field<T>(string name)
		{
			// Reads public or private fields alike.
			return (T)typeof(FormMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(editor);
		}

		XKButton Key(int cid)
		{
			return MW.GetXKButton(Field<XKDevice>("xd"), (ushort)cid);
		}

		void Select(int cid, MouseButtons button = MouseButtons.Left)
		{
			// A one-click mouse event at 0,0 on the key's region. A left click selects the key.
			Call("IM_RegionClick", cid, new MouseEventArgs(button, 1, 0, 0, 0));
		}

		/// <summary>
		/// Opens the key menu with a right click on the key and clicks the item; the runtime's pipe
		/// is given a moment before the next call.
		/// </summary>
		void Click(int cid, string item)
		{
			// The right click selects the key and opens contextMenuStripIM. The menu is closed
			// after the item so the next right click opens it afresh.
			Select(cid, MouseButtons.Right);
			editor.Invoke(new Action(() =>
			{
				Field<ToolStripMenuItem>(item).PerformClick();
				Field<ContextMenuStrip>("contextMenuStripIM").Close();
			}));
			Thread.Sleep(300);
		}

		/// <summary>
		/// The key's Case in the script file.
		/// </summary>
		static string Case(int cid)
		{
			string script = File.ReadAllText(RuntimeDevice.ScriptPath, Encoding.Unicode);
			// UTF-16, as WriteScript writes it. The match runs from "Case cid" lazily up to just
			// before two tabs and the next Case or End Select. Singleline lets . span lines, so
			// Case(1006) ends before "\t\tCase 1007".
			return Regex.Match(script, "Case " + cid + ".*?(?=\t\t(Case |End Select))", RegexOptions.Singleline).Value;
		}

		/// <summary>
		/// The key gets a software macro typing "hi" and a hardware macro with the key a.
		/// </summary>
		void Give(int cid)
		{
			// Both macro lists are replaced, so the key's earlier macros are dropped.
			// ConstructScript then writes the key's Case from them.
			XKButton xkb = Key(cid);
			xkb.MacroSW = new List<Macro> { new Macro { Layer = Scope.LayerDefault_SW, App = Scope.AppDefault_SW, MacroState = MacroState.Press,
				MacroElements = { new MacroElement { Description = "hi", isTextMacro = true, Text = "hi" } } } };
			xkb.MacroHW_scr = new List<Macro> { new Macro { Layer = new Layer("Layer_1", "Layer_1"), MacroState = MacroState.Press,
				MacroElements = { new MacroElement { Description = "Keys[a]", isKeycaptureMacro = true, ScanCodes = { new[] { 30, 1 }, new[] { 30, 0 } } } } } };
			Call("ConstructScript", xkb);
		}

		static string LegendFile
		{
			// For example, Legends_Script_1300_1.lgd beside Script_1300_1.mw3.
			get { return Path.Combine(Path.GetDirectoryName(RuntimeDevice.ScriptPath), "Legends_" + Path.GetFileNameWithoutExtension(RuntimeDevice.ScriptPath) + ".lgd"); }
		}

		/// <summary>
		/// Double-clicks the key on the Labels picture and types the legend into the box it asks
		/// with.
		/// </summary>
		void Legend(int cid, string text)
		{
			editor.Invoke(new Action(() =>
			{
				// The timer is set up before the double click, because the handler shows the box
				// modally and waits. The timer stops at the first visible box.
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += (s, e) =>
				{
					MyMessageBox box = Application.OpenForms.OfType<MyMessageBox>().FirstOrDefault(f => f.Visible);
					if (box == null)
						return;
					timer.Stop();
					box.Controls.Find("textboxInput2", true)[0].Text = text;
					((Button)box.Controls.Find("btn3", true)[0]).PerformClick();
				};
				timer.Start();
			}));
			Call("IMFull_RegionDoubleClick", cid, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
		}

		/// <summary>
		/// Runs the test and then gives the device its script and legends back.
		/// </summary>
		void Run(Action test)
		{
			string script = Field<XKDevice>("xd").ScriptSource;
			string legends = LegendFile;
			// Null means there was no legend file, so finally deletes any file the test made.
			string legendText = File.Exists(legends) ? File.ReadAllText(legends) : null;
			try
			{
				test();
			}
			finally
			{
				// Waits as Click does before touching the runtime again. Then the script is
				// restored, passed to the runtime and the device reloaded, in that order.
				Thread.Sleep(300);
				Field<XKDevice>("xd").ScriptSource = script;
				if (legendText == null)
					File.Delete(legends);
				else
					File.WriteAllText(legends, legendText);
				Call("LorvarioUpdateSelectedDevice", null, true);
				Call("ReloadDevice");
			}
		}

		[Fact]
		public void CopyPasteCutPasteAndDropGiveTheKeysMacrosToOthers()
		{
			Run(() =>
			{
				Give(1005);
				Click(1005, "toolStripMenuItemCopy");
				Click(1006, "toolStripMenuItemPaste");
				// Copy leaves the source key's macro in place while the pasted key gets it.
				Assert.Contains("MW3.sendUnicodeString(\"hi\")", Case(1006));
				Assert.Contains("MW3.sendUnicodeString(\"hi\")", Case(1005));
				// The paint handler's second parameter is by reference. MethodInfo.Invoke writes
				// its new value back into this array, where the assertion reads it.
				object[] paint = { 1006, "" };
				Call("IM_RegionPaint", paint);
				Assert.Equal("MacroSelected", paint[1]);
				// Rows follow the keys from 1001, so row 5 is key 1006 and column 1 shows the
				// macro text.
				Assert.Equal("hi", Field<DataGridView>("dgwList").Rows[5].Cells[1].Value);

				Click(1005, "toolStripMenuItemCut");
				Click(1007, "toolStripMenuItemPaste");
				Assert.Contains("MW3.sendUnicodeString(\"hi\")", Case(1007));
				// Cut removes the macro from the source key once it is pasted.
				Assert.DoesNotContain("sendUnicodeString", Case(1005));

				// The drag data holds the source key's number. A drop on 1008 gives that key
				// 1007's macro.
				Call("IM_RegionDragDrop", 1008, new DragEventArgs(new DataObject(1007), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
				Assert.Contains("MW3.sendUnicodeString(\"hi\")", Case(1008));
				// The runtime loaded the script: its compiled script and its copy hold the macros.
				Assert.Contains("MW3.sendUnicodeString(\"hi\")", Regex.Match(RuntimeDevice.ScriptSource, "Case 1008.*?Case 1009", RegexOptions.Singleline).Value);
			});
		}

		[Fact]
		public void EditMenuCutCopyAndPasteActOnTheSelectedKeys()
		{
			Action<int, string> edit = (cid, item) =>
			{
				// A left click selects the key, then the Edit menu item acts on the selection.
				Select(cid);
				editor.Invoke(new Action(() => EditorTests.Item(editor, item).PerformClick()));
				Thread.Sleep(300);
			};
			Run(() =>
			{
				Give(1010);
				edit(1010, "copyToolStripMenuItem");
				edit(1011, "pasteToolStripMenuItem");
				Assert.Contains("MW3.sendUnicodeString(\"hi\")", Case(1011));
				edit(1010, "cutToolStripMenuItem");
				edit(1012, "pasteToolStripMenuItem");
				Assert.Contains("MW3.sendUnicodeString(\"hi\")", Case(1012));
				Assert.DoesNotContain("sendUnicodeString", Case(1010));
			});
		}

		[Fact]
		public void EachDeleteTakesItsPartOffTheKey()
		{
			Run(() =>
			{
				Give(1009);
				Legend(1009, "Key 9");
				// The legend entry is prefixed with the key's index from 0, so key 1009 gives 8_.
				Assert.Contains("8_Text1Text=Key 9", File.ReadAllText(LegendFile));
				// Each Delete item takes one part: software macros, then hardware, then legends.
				// Delete All takes every part at once, also in the runtime's copy.
				Click(1009, "toolStripMenuItemDelSW");
				Assert.DoesNotContain("sendUnicodeString", Case(1009));
				Assert.Contains("HW.sendScanCode(\"30:1,30:0\")", Case(1009));
				Click(1009, "toolStripMenuItemDelHW");
				Assert.DoesNotContain("sendScanCode", Case(1009));
				Click(1009, "toolStripMenuItemDelLabels");
				Assert.DoesNotContain("8_", File.ReadAllText(LegendFile));

				Give(1009);
				Legend(1009, "Key 9");
				Click(1009, "toolStripMenuItemDelAll");
				Assert.DoesNotContain("send", Case(1009));
				Assert.DoesNotContain("8_", File.ReadAllText(LegendFile));
				Assert.DoesNotContain("send", Regex.Match(RuntimeDevice.ScriptSource, "Case 1009.*?Case 1010", RegexOptions.Singleline).Value);
			});
		}

		[Fact]
		public void RestrictAndBlockerMarkTheKeysCaseAndTheRuntimeTakesThem()
		{
			Run(() =>
			{
				// Restrict adds -restricted- to the Case comment and the runtime marks the key.
				// The All items act on every key of the runtime's device.
				Click(1010, "toolStripMenuItemRestrict");
				Assert.StartsWith("Case 1010 'Button 10 -restricted-\r\n", Case(1010));
				Assert.True(RuntimeDevice.XKControl.XKbutton.Single(k => k.CID == 1010).Restricted);
				Click(1010, "toolStripMenuItemUnrestrict");
				Assert.StartsWith("Case 1010 'Button 10\r\n", Case(1010));
				Assert.False(RuntimeDevice.XKControl.XKbutton.Single(k => k.CID == 1010).Restricted);
				Click(1010, "toolStripMenuItemRestrictAll");
				Assert.True(RuntimeDevice.XKControl.XKbutton.All(k => k.Restricted));
				Click(1010, "toolStripMenuItemUnRestrictAll");
				Assert.False(RuntimeDevice.XKControl.XKbutton.Any(k => k.Restricted));

				// Blocker works the same way with -blocked- and the key's Blocked flag.
				Click(1010, "toolStripMenuItemBlocker");
				Assert.StartsWith("Case 1010 'Button 10 -blocked-\r\n", Case(1010));
				Assert.True(RuntimeDevice.XKControl.XKbutton.Single(k => k.CID == 1010).Blocked);
				Click(1010, "toolStripMenuItemUnblocker");
				Assert.StartsWith("Case 1010 'Button 10\r\n", Case(1010));
				Assert.False(RuntimeDevice.XKControl.XKbutton.Single(k => k.CID == 1010).Blocked);
			});
		}

		[Fact]
		public void AScriptLineWithALargeKeyTagButNoCaseNamesNoKey()
		{
			Run(() =>
			{
				XKDevice xd = Field<XKDevice>("xd");
				// A comment line naming both large key tags is put before the class. After the
				// restrict rewrites and reloads the script, key 1001 still has no large key, so
				// tags outside a Case line mark no key.
				xd.ScriptSource = xd.ScriptSource.Replace("Public Class Script", "' Keys tagged -m1m- and -m1- make a large key\r\nPublic Class Script");
				Click(1010, "toolStripMenuItemRestrict");
				Assert.StartsWith("Case 1010 'Button 10 -restricted-\r\n", Case(1010));
				Assert.True(RuntimeDevice.XKControl.XKbutton.Single(k => k.CID == 1010).Restricted);
				Assert.Equal("", Key(1001).MultiKey);
			});
		}

		/// <summary>
		/// A macro of a named layer for all applications goes into the layer's Else branch of its
		/// application check, also when there is no default layer; a web page with no browser is
		/// given with an empty one; a hardware macro step that is a password entry is dropped and
		/// the next step is still encoded.
		/// </summary>
		[Fact]
		public void TheScriptOfAKeyHoldsEachMacroInItsPlace()
		{
			// A one-step text macro for the given layer and application.
			Func<Layer, App, string, Macro> text = (layer, app, t) => new Macro { Layer = layer, App = app, MacroState = MacroState.Press,
				MacroElements = { new MacroElement { Description = t, isTextMacro = true, Text = t } } };
			Layer shift = new Layer("Shift", "Shift");
			Run(() =>
			{
				XKButton xkb = Key(1003);
				xkb.MacroSW = new List<Macro> { text(shift, new App("notepad", "notepad"), "a"), text(shift, Scope.AppDefault_SW, "b") };
				Call("ConstructScript", xkb);
				string script = Field<XKDevice>("xd").ScriptSource;
				// The macro for all applications on Shift comes right after the Else of the
				// application check, inside the pressed state.
				Assert.Matches("Else 'App Check +\\[MWTAG15\\]\r\n\t+If State 'Pressed +\\[MWTAG10\\]\r\n\t+'<b>", script);

				xkb = Key(1004);
				xkb.MacroSW = new List<Macro> { new Macro { Layer = Scope.LayerDefault_SW, App = Scope.AppDefault_SW, MacroState = MacroState.Press,
					MacroElements = { new MacroElement { Description = "page", isShortcutMacro = true, URL = "http://localhost/" } } } };
				Call("ConstructScript", xkb);
				// A web page without a browser is given with an empty first argument.
				Assert.Contains("MW3.RunApp(\"\",\"http://localhost/\")", Field<XKDevice>("xd").ScriptSource);

				xkb = Key(1005);
				xkb.MacroHW_scr = new List<Macro> { new Macro { Layer = new Layer("Layer_1", "Layer_1"), MacroState = MacroState.Press, MacroElements = {
					new MacroElement { Description = "password", CustomMacro = { "HW.RawHWMacro(\"FC 02 FE 00\")" } },
					new MacroElement { Description = "Keys[a]", isKeycaptureMacro = true, ScanCodes = { new[] { 30, 1 }, new[] { 30, 0 } } } } } };
				editor.Invoke(new Action(() =>
				{
					// Queued on the UI thread before ConstructScript, since the boxes shown for
					// the password step would otherwise block the call.
					EditorDeviceTests.Answer("Error in macro", "OK");
					EditorDeviceTests.Answer("Error", "OK");
				}));
				Call("ConstructScript", xkb);
				// Equal to the Hex of a macro holding only the key a step, so the password step
				// was dropped and the next step still encoded.
				Assert.Equal("04 FE 04", xkb.MacroHW_scr.Single().Hex);
			});
		}

		/// <summary>
		/// Keys 11 and 12 are selected (a click and a click with Ctrl held) and made a large key
		/// whose main key is key 11; Remove Large Key on key 12 undoes it.
		/// </summary>
		[Fact]
		public void ALargeKeyIsAppliedToTheSelectedKeysAndRemoved()
		{
			Run(() =>
			{
				Select(1011);
				// Adding 1012 to keysSelected directly stands in for the click with Ctrl held.
				editor.Invoke(new Action(() => Field<List<int>>("keysSelected").Add(1012)));
				Click(1012, "toolStripMenuItemApplyLK");
				Assert.StartsWith("Case 1011 'Button 11 -m1m-\r\n", Case(1011));
				Assert.StartsWith("Case 1012 'Button 12 -m1-\r\n", Case(1012));
				// Skip(10) starts at key 11. Comparing with two values also requires the device to
				// have exactly twelve keys.
				Assert.Equal(new[] { "-m1m-", "-m1-" }, RuntimeDevice.XKControl.XKbutton.Skip(10).Select(k => k.MultiKey));
				Click(1012, "toolStripMenuItemRemoveLK");
				Assert.StartsWith("Case 1011 'Button 11\r\n", Case(1011));
				Assert.StartsWith("Case 1012 'Button 12\r\n", Case(1012));
				Assert.Equal(new[] { "", "" }, RuntimeDevice.XKControl.XKbutton.Skip(10).Select(k => k.MultiKey));
			});
		}

		[Fact]
		public void ARightClickOpensTheKeyMenuAndTheMacroListSelectsAndOpensKeys()
		{
			ContextMenuStrip menu = Field<ContextMenuStrip>("contextMenuStripIM");
			Select(1003, MouseButtons.Right);
			editor.Invoke(new Action(() =>
			{
				Assert.True(menu.Visible);
				// The menu's first item is the key's title while the menu is open, and Unrestrict
				// is disabled for a key that is not restricted. After closing, the first item is a
				// separator.
				Assert.Equal("Button 3", menu.Items[0].Text);
				Assert.False(Field<ToolStripMenuItem>("toolStripMenuItemUnrestrict").Enabled);
				menu.Close();
				Assert.IsType<ToolStripSeparator>(menu.Items[0]);
			}));

			DataGridView list = Field<DataGridView>("dgwList");
			editor.Invoke(new Action(() =>
			{
				// Tab 2 shows the macro list. Making row 3 current selects key 1004.
				Field<TabControl>("tabControlDevice").SelectedIndex = 2;
				list.Focus();
				list.CurrentCell = list.Rows[3].Cells[0];
			}));
			Assert.Equal(new[] { 1004 }, Field<List<int>>("keysSelected"));
			// A double click on row 4 opens the macro editor window for key 1005.
			Call("dgwList_CellMouseDoubleClick", list, new DataGridViewCellMouseEventArgs(1, 4, 0, 0, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0)));
			VisProgUI prog = null;
			// The window is waited for up to 100 × 50 ms.
			for (int i = 0; i < 100 && (prog = Application.OpenForms.OfType<VisProgUI>().FirstOrDefault()) == null; i++)
				Thread.Sleep(50);
			Assert.Equal(1005, prog.CID);
			editor.Invoke(new Action(() =>
			{
				// The window is closed and the first tab shown again, leaving the shared editor as
				// the other tests expect it.
				prog.Close();
				Field<TabControl>("tabControlDevice").SelectedIndex = 0;
			}));
		}
	}
}
