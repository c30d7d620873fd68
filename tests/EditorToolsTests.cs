/*
 * Exercises the editor's view, tools, help, update and label actions on one shared editor. Each
 * test acts on the editor's thread through Invoke or BeginInvoke, then checks the windows, files
 * and device state that result. Windows that open are found by polling the open forms. Message
 * boxes are answered by a handler set up on the editor's thread before the click that shows them.
 * Script changes are checked against the runtime's device object, so the editor's save must
 * already have reached it when the test reads it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ControlLib;
using MWLib;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The editor's View > Script Code and Rotate, Tools, Help and the two labels, on one editor
	/// (EditorFixture) for the class.
	/// </summary>
	public class EditorToolsTests : IClassFixture<EditorFixture>
	{
		/// <summary>
		/// Its controls may be touched only on its own thread, hence every Invoke.
		/// </summary>
		readonly Form editor;

		public EditorToolsTests(EditorFixture fixture)
		{
			editor = fixture.Editor;
		}

		/// <summary>
		/// The open form that matches, once it shows and its handle is made on its thread (until
		/// then mono runs Invoke on the caller's).
		/// </summary>
		static Form WaitForForm(Func<Form, bool> match)
		{
			DateTime end = DateTime.Now.AddSeconds(30);
			while (DateTime.Now < end)
			{
				// ToList copies the open forms before they are searched, since other threads may
				// open or close forms meanwhile. A form counts only once it is visible and belongs
				// to another thread.
				Form form = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.Visible && f.InvokeRequired && match(f));
				if (form != null)
					return form;
				Thread.Sleep(100);
			}
			// Reached after 30 s of polling every 100 ms, about 300 looks.
			throw new TimeoutException("No such window showed.");
		}

		/// <summary>
		/// Clicks the named button of the next MyMessageBox on the editor's thread and returns the
		/// box's message.
		/// </summary>
		static Func<string> AnswerBox(Form editor, string button)
		{
			// Set on the editor's thread when the box shows, and polled by the returned function.
			string message = null;
			// Registered before the click that opens the box, since that click holds the editor's
			// thread until the box is answered.
			editor.Invoke(new Action(() => ControlLibTests.ClickWhenShown(button,
				box => message = box.Controls.Find("lblMessage", true)[0].Text)));
			// Returning a waiter lets the caller click first and wait afterwards; a null result
			// after 30 s means no box showed.
			return () =>
			{
				DateTime end = DateTime.Now.AddSeconds(30);
				while (message == null && DateTime.Now < end)
					Thread.Sleep(100);
				return message;
			};
		}

		[Fact]
		public void ScriptCodeListsTheErrorAtItsLineAndSaveHasTheRuntimeLoadTheFixedScript()
		{
			// BeginInvoke returns at once, so the test can wait for the window while the click may
			// still be running on the editor's thread.
			editor.BeginInvoke(new Action(() => EditorTests.Item(editor, "ScrCodeToolStripMenuItem").PerformClick()));
			Form window = WaitForForm(f => f.Text.StartsWith("Script Code - KP-12"));
			string original = null;
			string listed = null;
			window.Invoke(new Action(() =>
			{
				TextBox code = window.Controls.OfType<TextBox>().Single();
				ListBox errors = window.Controls.OfType<ListBox>().Single();
				Func<string, System.Windows.Forms.Button> button = text => window.Controls.OfType<FlowLayoutPanel>().Single()
					.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text == text);
				// The lines are joined the way the editor stores script text, so the Replace calls
				// below find the declaration.
				original = MW.ScriptLinesToString(code.Lines.ToList());
				// Appending the undeclared y gives the compile exactly one error, on the
				// declaration's line.
				code.Text = original.Replace("Dim AppName As String = \"\"", "Dim AppName As String = \"\" & y");
				button("Compile").PerformClick();
				listed = string.Join("|", errors.Items.Cast<string>());
				// The saved text only adds a comment, so it compiles and the runtime can load it.
				code.Text = original.Replace("Dim AppName As String = \"\"", "Dim AppName As String = \"\" ' saved");
				button("Save").PerformClick();
			}));

			int line = Util.SplitScrLines(original).FindIndex(l => l.Contains("Dim AppName As String")) + 1;
			Assert.Equal("Line " + line + ": 'y' is not declared. It may be inaccessible due to its protection level.", listed);
			XKDevice device = MW.GetXKDevice(MW3r.FormMain.XKdevices, 1300, 1, true);
			string saved = original.Replace("Dim AppName As String = \"\"", "Dim AppName As String = \"\" ' saved");
			// The source, the file on disk, read as UTF-16, and the loaded interface are all
			// checked, so the save reached both the file and the runtime.
			Assert.Equal(saved, device.ScriptSource);
			Assert.Equal(saved, File.ReadAllText(device.ScriptPath, Encoding.Unicode));
			Assert.NotNull(device.ScriptInterface);
		}

		[Fact]
		public void RotateTurnsThePictureAndKeepsTheAngleInTheScript()
		{
			ImageMap im = EditorTests.Find<ImageMap>(editor, "IM");
			Size before = Size.Empty, turned = Size.Empty, back = Size.Empty;
			string angle = null;
			editor.Invoke(new Action(() =>
			{
				before = im.Image.Size;
				EditorTests.Item(editor, "RotatetoolStripMenuItem").PerformClick();
				turned = im.Image.Size;
				// Read after one turn, so the script's rotation line must say 90.
				angle = Util.SplitScrLines(MW.GetXKDevice(MW3r.FormMain.XKdevices, 1300, 1, true).ScriptSource).Single(l => l.Contains("Image Rotation:"));
				// Three more turns complete the circle, bringing back the starting size and 0 in
				// the script.
				for (int i = 0; i < 3; i++)
					EditorTests.Item(editor, "RotatetoolStripMenuItem").PerformClick();
				back = im.Image.Size;
			}));
			// A quarter turn swaps width and height.
			Assert.Equal(new Size(before.Height, before.Width), turned);
			Assert.Equal("' Image Rotation: 90", angle);
			Assert.Equal(before, back);
			Assert.Contains("' Image Rotation: 0\r\n", MW.GetXKDevice(MW3r.FormMain.XKdevices, 1300, 1, true).ScriptSource);
		}

		/// <summary>
		/// Each tool is the stand-in under the tool's file name; its window is titled with that name.
		/// Character Map is looked for under %windir%\system32.
		/// </summary>
		[Fact]
		public void ToolsStartTheProgramsFromTheProgramFolder()
		{
			// Pointing windir at the program folder makes the Character Map item find its program
			// there.
			Environment.SetEnvironmentVariable("windir", MW.STARTDIR);
			string[][] tools =
			{
				new[] { "toolStripMenuItemDeviceFinder", "DeviceFinder.exe" },
				new[] { "MouseUtilitytoolStripMenuItem", "MouseButtonTest.exe" },
				new[] { "absoluteMouseUtilityToolStripMenuItem", "AbsoluteMouseCalibration.exe" },
				new[] { "xkeysBacklightUtilityToolStripMenuItem", "XKeysBacklight.exe" },
				new[] { "CharacterMaptoolStripMenuItem", "charmap.exe" },
			};
			// Each pair holds the menu item's name and the title of the window it must open.
			foreach (string[] tool in tools)
			{
				editor.Invoke(new Action(() => EditorTests.Item(editor, tool[0]).PerformClick()));
				MW3r.Tools.PIWindow window = null;
				DateTime end = DateTime.Now.AddSeconds(30);
				// Polls the runtime's window list every 200 ms for up to 30 s.
				while (window == null && DateTime.Now < end)
				{
					Thread.Sleep(200);
					window = MW3r.Tools.PIWindow.OpenWindows.FirstOrDefault(w => w.Text == tool[1]);
				}
				Assert.True(window != null, tool[1] + " did not show");
				// Killing the started process leaves no window with that title behind for later
				// tests.
				Process.GetProcessById(window.ProcessID).Kill();
			}
		}

		[Fact]
		public void HelpShowsTheHelpPageAndAdvancedHelpTheDevicesHelp()
		{
			editor.Invoke(new Action(() => EditorTests.Item(editor, "HelpMeToolStripMenuItem").PerformClick()));
			Form help = WaitForForm(f => f.Text == "Help");
			editor.Invoke(new Action(() => EditorTests.Item(editor, "advancedHelpToolStripMenuItem").PerformClick()));
			Form device = WaitForForm(f => f.Text == "Help - KP-12");
			string helpText = null, deviceText = null;
			// Both help windows are read and closed through the editor's thread.
			editor.Invoke(new Action(() =>
			{
				helpText = help.Controls.OfType<TextBox>().Single().Text;
				deviceText = device.Controls.OfType<TextBox>().Single().Text;
				help.Close();
				device.Close();
			}));
			Assert.Contains("Script Code", helpText);
			Assert.Contains("1001-1004", deviceText);
		}

		/// <summary>
		/// The update address (UpdateAddress in tests/App.config) is a file in the program folder:
		/// the same version is no update, a newer one is offered and its installer downloaded.
		/// </summary>
		[Fact]
		public void CheckForUpdatesOffersOnlyANewerVersionAndDownloadsItsInstaller()
		{
			// The update check reads its version file from this folder; the folder and the
			// downloaded copy are removed in finally, whatever the outcome.
			string dir = Path.Combine(MW.STARTDIR, "updatetest");
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "update-setup.exe"), "installer");
			string downloaded = Path.Combine(Path.GetTempPath(), "update-setup.exe");
			File.Delete(downloaded);
			try
			{
				// The first line is the offered version and the second the installer's file name;
				// offering the running version must yield no update.
				File.WriteAllText(Path.Combine(dir, "update.txt"), MW.APPVERSION + "\r\nupdate-setup.exe\r\n");
				Func<string> message = AnswerBox(editor, "btn2");
				editor.Invoke(new Action(() => EditorTests.Item(editor, "CheckUpdateStripMenuItem").PerformClick()));
				Assert.Equal("No updates available", message());
				// The check has ended before the next one starts.
				Thread check = (Thread)typeof(MW3g.FormMain).GetField("updateThread", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(editor);
				Assert.True(check.Join(30000));

				Version version = new Version(MW.APPVERSION);
				// A higher major version must be offered; e.g. if APPVERSION were 3.2.1, the file
				// offers 4.0.
				File.WriteAllText(Path.Combine(dir, "update.txt"), new Version(version.Major + 1, 0) + "\r\nupdate-setup.exe\r\n");
				message = AnswerBox(editor, "btn2");
				editor.Invoke(new Action(() => EditorTests.Item(editor, "CheckUpdateStripMenuItem").PerformClick()));
				Assert.Equal("Download new version?", message());
				// Not installed: the second box is answered No.
				message = AnswerBox(editor, "btn4");
				Assert.StartsWith("Install new version?", message());
				// The downloaded file's text shows the installer was copied from the update folder
				// to the temp folder.
				Assert.Equal("installer", File.ReadAllText(downloaded));
			}
			finally
			{
				Directory.Delete(dir, true);
				File.Delete(downloaded);
			}
		}

		[Fact]
		public void AboutShowsTheAboutBox()
		{
			// BeginInvoke lets the test find and close the About box from its own thread while the
			// click is still running.
			editor.BeginInvoke(new Action(() => EditorTests.Item(editor, "aboutMacroworks3ToolStripMenuItem").PerformClick()));
			Form about = WaitForForm(f => f.Text == "About");
			about.Invoke(new Action(() => about.Close()));
		}

		[Fact]
		public void DeviceAndApplicationLabelsOpenTheirLists()
		{
			bool device = false, app = false;
			// OnClick is protected, so reflection raises each label's click the way a mouse click
			// would.
			MethodInfo onClick = typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic);
			editor.Invoke(new Action(() =>
			{
				ComboBox devices = EditorTests.Find<ComboBox>(editor, "comboBoxDevice");
				ComboBox apps = EditorTests.Find<ComboBox>(editor, "comboBoxApp");
				onClick.Invoke(EditorTests.Find<Label>(editor, "labelDevice"), new object[] { EventArgs.Empty });
				device = devices.DroppedDown;
				// Each list is closed again at once, so the next check and later tests find no
				// list dropped down.
				devices.DroppedDown = false;
				onClick.Invoke(EditorTests.Find<Label>(editor, "labelApp"), new object[] { EventArgs.Empty });
				app = apps.DroppedDown;
				apps.DroppedDown = false;
			}));
			Assert.True(device);
			Assert.True(app);
		}
	}
}
