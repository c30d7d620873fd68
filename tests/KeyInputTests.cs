using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MW3r;
using MW3r.Tools;
using MWLib;
using Xunit;

namespace Tests
{
	public class KeyInputTests
	{
		/// <summary>
		/// The key events the device's script gets ("CID State TimeStamp") and the active windows it
		/// is told of ("caption|process"), in the order they come.
		/// </summary>
		static readonly ConcurrentQueue<string> keys = new ConcurrentQueue<string>();
		static readonly ConcurrentQueue<string> apps = new ConcurrentQueue<string>();

		/// <summary>
		/// Runs the test with the stub device's script changed as a user would change it: every key
		/// event and active window recorded, and key 1007 typing "h" on press and "i" on release,
		/// below a hardware section typing "x" as the editor writes it (the device's own macro).
		/// The script is saved and reloaded as the editor has it done (MW3rPipe), then put back.
		/// </summary>
		static void WithRecordingScript(Action test)
		{
			XKDevice xkd = MW.GetXKDevice(FormMain.XKdevices, 1300, 1, true);
			string original = xkd.ScriptSource;
			string s = original;
			s = s.Replace("\t\tSelect Case CID\r\n", "\t\tRecord(\"keys\", CID & \" \" & State & \" \" & TimeStamp)\r\n\t\tSelect Case CID\r\n");
			s = s.Replace("\t\tAppName = ProcessName\r\n", "\t\tAppName = ProcessName\r\n\t\tRecord(\"apps\", WindowCaption & \"|\" & ProcessName)\r\n");
			s = s.Insert(s.IndexOf("\r\n", s.IndexOf("Case 1007")) + 2, "\t\t'Layer_1\t[HWTAG1]\r\n\t\t'Press\t[HWTAG2]\r\n" +
				"\t\t\tHW.sendScanCode(\"45:1,45:0\")\r\n\t\t'Release\t[HWTAG3]\r\n\t\t\tHW.sendScanCode(\"45:1,45:0\")\r\n");
			int press = s.IndexOf("\r\n", s.IndexOf("[MWTAG10]", s.IndexOf("Case 1007"))) + 2;
			s = s.Insert(press, "\t\t\t\tMW3.sendScanCode(\"35:1,35:0\")\r\n");
			int release = s.IndexOf("\r\n", s.IndexOf("[MWTAG11]", press)) + 2;
			s = s.Insert(release, "\t\t\t\tMW3.sendScanCode(\"23:1,23:0\")\r\n");
			s = s.Replace("End Class", "\tSub Record(Name As String, Text As String)\r\n" +
				"\t\tCType(AppDomain.CurrentDomain.GetData(\"KeyInputTests.\" & Name), System.Collections.Concurrent.ConcurrentQueue(Of String)).Enqueue(Text)\r\n" +
				"\tEnd Sub\r\nEnd Class");
			AppDomain.CurrentDomain.SetData("KeyInputTests.keys", keys);
			AppDomain.CurrentDomain.SetData("KeyInputTests.apps", apps);
			try
			{
				Load(xkd, s);
				test();
			}
			finally
			{
				Load(xkd, original);
			}
		}

		static void Load(XKDevice xkd, string source)
		{
			MW.ScriptFileWrite(xkd.ScriptPath, false, Encoding.Unicode, source);
			new MW3rPipe().UpdateSelectedDevice(xkd, true);
		}

		/// <summary>
		/// Appends a key report of unit 1 to the stub device's input: key bytes 3 to 5 (one per
		/// column, bit = row) and the time stamp in bytes 7 to 10. Then lets the form handle events
		/// until the script has got count key events in all (at most 5 s).
		/// </summary>
		static void Report(string keyBytes, string timeStamp, int count)
		{
			File.AppendAllText(Path.Combine(RuntimeTests.DevicesDir, "KP-12", "input"),
				"00 01 00 " + keyBytes + " 00 " + timeStamp + string.Concat(Enumerable.Repeat(" 00", 22)) + "\n");
			DateTime end = DateTime.Now.AddSeconds(5);
			while (keys.Count < count && DateTime.Now < end)
				Application.DoEvents();
		}

		static void WaitFor(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(5);
			while (!done() && DateTime.Now < end)
				Application.DoEvents();
		}

		static Form FocusedForm(string caption, TextBox box)
		{
			var form = new Form { Text = caption, StartPosition = FormStartPosition.Manual, Location = new Point(100, 100), Size = new Size(300, 100) };
			form.Controls.Add(box);
			form.Show();
			PIWindow.WindowToFront(form.Handle);
			WaitFor(() => PIWindow.ActiveWindow.Text == caption);
			box.Focus();
			return form;
		}

		[Fact]
		public void KeyReportRunsTheKeysPressAndReleaseCodeWhichTypeIntoTheFocusedWindow()
		{
			Assert.NotNull(RuntimeTests.Runtime);
			var box = new TextBox { Width = 200 };
			Form form = FocusedForm("KeyInputTests typing", box);
			try
			{
				WithRecordingScript(() =>
				{
					string[] before = keys.ToArray();
					// Key 1007: column byte 4, bit 2; time stamp 0x0102 (least significant byte last).
					Report("00 04 00", "00 00 01 02", before.Length + 1);
					WaitFor(() => box.Text == "h");
					Report("00 00 00", "00 00 01 03", before.Length + 2);
					WaitFor(() => box.Text == "hi");
					Assert.Equal(new[] { "1007 True 258", "1007 False 259" }, keys.Skip(before.Length));
				});
			}
			finally
			{
				form.Close();
			}
			Assert.Equal("hi", box.Text);
		}

		[Fact]
		public void KeysOfOneByteKeepTheirOwnStateAndARepeatedReportFiresNothing()
		{
			Assert.NotNull(RuntimeTests.Runtime);
			WithRecordingScript(() =>
			{
				int n = keys.Count;
				Report("01 00 00", "00 00 00 01", n + 1);  // 1001 down
				Report("01 00 00", "00 00 00 02", n + 1);  // the same keys again
				Report("03 00 00", "00 00 00 03", n + 2);  // 1002 down as well
				Report("02 00 00", "00 00 00 04", n + 3);  // 1001 up
				Report("00 00 00", "00 00 00 05", n + 4);  // 1002 up
				Assert.Equal(new[] { "1001 True 1", "1002 True 3", "1001 False 4", "1002 False 5" }, keys.Skip(n));
			});
		}

		[Fact]
		public void ActiveWindowCaptionAfterItsDashAndItsProcessReachTheScript()
		{
			Assert.NotNull(RuntimeTests.Runtime);
			WithRecordingScript(() =>
			{
				Form form = FocusedForm("notes.txt - KeyInputTests Window", new TextBox());
				try
				{
					string expected = "keyinputtests window|" + Process.GetCurrentProcess().ProcessName;
					WaitFor(() => apps.Contains(expected));
					Assert.Contains(expected, apps);
				}
				finally
				{
					form.Close();
				}
			});
		}
	}
}
