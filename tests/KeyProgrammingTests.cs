using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MW3g;
using MW3r.Tools;
using MWLib;
using Button = System.Windows.Forms.Button;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The editor, started once for the key programming tests and closed after them.
	/// </summary>
	public class EditorFixture : IDisposable
	{
		Thread ui;
		public Form Editor;

		public EditorFixture()
		{
			Editor = EditorTests.StartEditor(out ui);
		}

		/// <summary>
		/// The editor first handles the X events of the windows the tests closed: once its thread
		/// has ended, mono would hand them to the next thread that handles messages. The runtime's
		/// pipe takes its next call once the editor's last pipe connection is collected.
		/// </summary>
		public void Dispose()
		{
			Thread.Sleep(1000);
			Editor.Invoke(new Action(Editor.Close));
			Assert.True(ui.Join(10000));
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
	}

	public class KeyProgrammingTests : IClassFixture<EditorFixture>
	{
		EditorFixture fixture;

		public KeyProgrammingTests(EditorFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Waits up to 10 s for done. The windows live on the editor's thread: mono would handle
		/// their messages in this thread's Application.DoEvents too, so there is none here.
		/// </summary>
		static void Wait(Func<bool> done)
		{
			for (int i = 0; i < 200 && !done(); i++)
				Thread.Sleep(50);
			Assert.True(done());
		}

		/// <summary>
		/// Opens key cid's programming window as the runtime does over the pipe when the key is
		/// pressed while programming, once its handle is made on the editor's thread (until then
		/// mono runs Invoke on the caller's).
		/// </summary>
		static VisProgUI Open(int cid)
		{
			new MW3gPipe().OpenProgInterface(new XKButton() { CID = (ushort)cid });
			VisProgUI prog = null;
			Wait(() => (prog = Application.OpenForms.OfType<VisProgUI>().FirstOrDefault(p => p.CID == cid && p.InvokeRequired)) != null);
			return prog;
		}

		/// <summary>
		/// Types the keys (press and release of each) into the window's keystroke box, on the
		/// Release tab when release is set, and saves.
		/// </summary>
		static void TypeAndSave(VisProgUI prog, bool release, params int[] scanCodes)
		{
			prog.Invoke(new Action(() =>
			{
				EditorTests.Find<TabControl>(prog, "tabControlState").SelectedIndex = release ? 1 : 0;
				EditorTests.Find<TextBox>(prog, "textBoxKeys").Focus();
				PIWindow.WindowToFront(prog.Handle);
			}));
			Thread.Sleep(300);
			foreach (int sc in scanCodes)
			{
				PISendInput.SendScanCode(sc, true);
				PISendInput.SendScanCode(sc, false);
			}
			Macro typed = release ? prog.Release : prog.Press;
			Wait(() => (bool)prog.Invoke(new Func<bool>(() => typed.MacroElements.Any(me => me.ScanCodes.Count == 2 * scanCodes.Length))));
			prog.Invoke(new Action(() => EditorTests.Find<Button>(prog, "buttonSave").PerformClick()));
		}

		static string Script()
		{
			return File.ReadAllText(MW.GetXKDevice(MW3r.FormMain.XKdevices, 1300, 1, true).ScriptPath, Encoding.Unicode);
		}

		[Fact]
		public void KeysTypedIntoAKeysWindowAreSavedAsItsPressMacroAndTypedWhenTheKeyIsPressed()
		{
			VisProgUI prog = Open(1001);
			Assert.True(new MW3gPipe().isProgramming());
			TypeAndSave(prog, false, 0x23, 0x17);
			Assert.True(prog.IsDisposed);
			Assert.False(new MW3gPipe().isProgramming());
			Assert.Contains("Case 1001 'Button 1\r\n\t\t\tIf State 'Pressed          [MWTAG10]\r\n" +
				"\t\t\t\t'<Keys[h↓h↑i↓i↑]>\r\n\t\t\t\tMW3.sendScanCode(\"35:1,35:0,23:1,23:0\")\r\n\t\t\t\t'</Keys[h↓h↑i↓i↑]>\r\n" +
				"\t\t\tElse 'Released             [MWTAG11]\r\n", Script());

			// The runtime compiled the saved script: the key's press types the keys (into a box of a
			// window on the editor's thread, which handles its messages).
			Form editor = fixture.Editor;
			TextBox text = new TextBox();
			Form form = (Form)editor.Invoke(new Func<Form>(() =>
			{
				Form f = new Form() { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
				f.Controls.Add(text);
				f.Show();
				text.Focus();
				PIWindow.WindowToFront(f.Handle);
				return f;
			}));
			try
			{
				MW.GetXKDevice(MW3r.FormMain.XKdevices, 1300, 1, true).ScriptInterface.XKEvent(1001, true, 0, 0, 0);
				Wait(() => (string)editor.Invoke(new Func<string>(() => text.Text)) == "hi");
			}
			finally
			{
				editor.Invoke(new Action(form.Close));
			}
		}

		[Fact]
		public void AMacroIsSavedInItsScopeAndHalfAndLeavesTheKeysOtherScopes()
		{
			Scope scope = FormMain.scope_active;
			try
			{
				FormMain.scope_active = new Scope(Scope.LayerDefault_SW, new App("notepad", "notepad"));
				TypeAndSave(Open(1002), true, 0x1E);
				FormMain.scope_active = scope;
				VisProgUI prog = Open(1002);
				Assert.Empty(prog.Press.MacroElements.Concat(prog.Release.MacroElements));
				TypeAndSave(prog, false, 0x30);
				FormMain.scope_active = new Scope(Scope.LayerDefault_SW, new App("notepad", "notepad"));
				prog = Open(1002);
				Assert.Empty(prog.Press.MacroElements);
				Assert.Equal("Keys[a↓a↑]", prog.Release.MacroElements.Single().Description);
				prog.Invoke(new Action(prog.Close));
			}
			finally
			{
				FormMain.scope_active = scope;
			}
			string script = Script();
			Assert.Contains("Case 1002 'Button 2\r\n" +
				"\t\t\tIf AppName = \"notepad\" 'App Check [MWTAG15]\r\n" +
				"\t\t\t\tIf State 'Pressed          [MWTAG10]\r\n" +
				"\t\t\t\tElse 'Released             [MWTAG11]\r\n" +
				"\t\t\t\t\t'<Keys[a↓a↑]>\r\n\t\t\t\t\tMW3.sendScanCode(\"30:1,30:0\")\r\n\t\t\t\t\t'</Keys[a↓a↑]>\r\n" +
				"\t\t\t\tEnd If 'Press-Release      [/MWTAG10/MWTAG11]\r\n" +
				"\t\t\tElse 'App Check          [MWTAG15]\r\n" +
				"\t\t\t\tIf State 'Pressed          [MWTAG10]\r\n" +
				"\t\t\t\t\t'<Keys[b↓b↑]>\r\n\t\t\t\t\tMW3.sendScanCode(\"48:1,48:0\")\r\n\t\t\t\t\t'</Keys[b↓b↑]>\r\n" +
				"\t\t\t\tElse 'Released             [MWTAG11]\r\n" +
				"\t\t\t\tEnd If 'Press-Release      [/MWTAG10/MWTAG11]\r\n" +
				"\t\t\tEnd If 'End App Check    [/MWTAG15]\r\n" +
				"\t\tCase 1003", script);
			Assert.Empty(MW3r.FormMain.CompileScript(script).Errors);
		}
	}
}
