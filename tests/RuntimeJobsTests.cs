using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ControlLib;
using Microsoft.Win32;
using MW3r;
using MW3r.Tools;
using MWLib;
using Xunit;
using Button = System.Windows.Forms.Button;

namespace Tests
{
	public class RuntimeJobsTests
	{
		/// <summary>
		/// A script that notes what the runtime tells it.
		/// </summary>
		class Listener : Interfaces.IScript
		{
			public List<string> Heard = new List<string>();
			public void Initialize(Interfaces.MW3 host) { }
			public void ScriptLoad() { }
			public bool ScriptUnload() { return false; }
			public int Thread;
			public void DeviceChange(int[] DevInfo, bool Arrived)
			{
				Heard.Add((Arrived ? "arrived " : "removed ") + string.Join(",", DevInfo));
				Thread = System.Threading.Thread.CurrentThread.ManagedThreadId;
			}
			public string App;
			public int AppThread;
			public void ActiveAppChange(string WindowCaption, string ProcessName)
			{
				App = WindowCaption;
				AppThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
			}
			public void XKEvent(int CID, bool State, int TimerCounter, long TimeStamp, int Val) { }
			public void XKAnalogEvent(int CID, int[] Value, int TimerCounter, long TimeStamp, int Val) { }
			public void XKStringEvent(int CID, string Value, int TimerCounter, long TimeStamp, int Val) { }
			public void SysPowerChange(int Mode) { Heard.Add("power " + Mode); }
		}

		/// <summary>
		/// Answers the dialogs that open next, one step each, in order, as a user would: a step
		/// takes the first visible form it is for that no earlier step took. Each step has its own
		/// timer, as a timer does not tick again while its own step runs a modal dialog.
		/// </summary>
		static void Answer(params Tuple<Func<Form, bool>, Action<Form>>[] steps)
		{
			Answer(new List<Form>(), steps);
		}

		static void Answer(List<Form> done, Tuple<Func<Form, bool>, Action<Form>>[] steps)
		{
			var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && !done.Contains(f) && steps[0].Item1(f));
				if (form == null)
					return;
				timer.Stop();
				done.Add(form);
				if (steps.Length > 1)
					Answer(done, steps.Skip(1).ToArray());
				steps[0].Item2(form);
			};
			timer.Start();
		}

		static Tuple<Func<Form, bool>, Action<Form>> Step<T>(Action<T> step) where T : Form
		{
			return Tuple.Create<Func<Form, bool>, Action<Form>>(f => f is T, f => step((T)f));
		}

		/// <summary>
		/// A step on the box MessageBox.Show opens (mono's MessageBoxForm).
		/// </summary>
		static Tuple<Func<Form, bool>, Action<Form>> MessageBoxStep(Action<Form> step)
		{
			return Tuple.Create<Func<Form, bool>, Action<Form>>(f => f.GetType().Name == "MessageBoxForm", step);
		}

		static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true)[0];
		}

		static void Click(Form box, string button)
		{
			Find<Button>(box, button).PerformClick();
		}

		/// <summary>
		/// Pumps the messages of this thread until done holds (at most 20 s).
		/// </summary>
		internal static void WaitFor(Func<bool> done)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done() && watch.ElapsedMilliseconds < 20000)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			Assert.True(done());
		}

		/// <summary>
		/// Takes down the balloon tip the runtime showed on this thread. Mono keeps the last balloon
		/// of a tray icon until the icon is hidden; one left at the end makes the icon's finalizer
		/// fail when the test domain unloads.
		/// </summary>
		static void HideBalloonTip()
		{
			NotifyIcon icon = Private<NotifyIcon>(RuntimeTests.Runtime, "sysTrayIcon");
			icon.Visible = false;
			icon.Visible = true;
		}

		internal static T Private<T>(FormMain runtime, string name)
		{
			return (T)typeof(FormMain).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(runtime);
		}

		static object Call(string method, params object[] args)
		{
			return typeof(FormMain).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(RuntimeTests.Runtime, args);
		}

		/// <summary>
		/// A copy of the stub KP-12 that answers the unit ID request with uid, plugged in as a new
		/// folder and announced through the runtime's arrival handler.
		/// </summary>
		internal static string Plug(string name, int uid)
		{
			string folder = Path.Combine(RuntimeTests.DevicesDir, name);
			Directory.CreateDirectory(folder);
			string stub = Path.Combine(RuntimeTests.DevicesDir, "KP-12");
			File.Copy(Path.Combine(stub, "device.txt"), Path.Combine(folder, "device.txt"));
			File.WriteAllText(Path.Combine(folder, "replies"), File.ReadAllText(Path.Combine(stub, "replies")).Replace("=> 00 01 D6", "=> 00 " + uid.ToString("X2") + " D6"));
			RuntimeTests.Runtime.OnDeviceArrived(1300, EventArgs.Empty);
			return folder;
		}

		/// <summary>
		/// Unplugs the unit: the stub reports it gone (307) to the runtime's error handler, which
		/// hands the removal to the form's thread (this one, pumping here), as in the running
		/// program, where the form has its window.
		/// </summary>
		internal static void Unplug(string folder, int uid)
		{
			Assert.NotEqual(IntPtr.Zero, RuntimeTests.Runtime.Handle);
			try
			{
				Directory.Delete(folder, true);
				WaitFor(() => !Listed(uid) && Listed(1));
				HideBalloonTip();
			}
			finally
			{
				DestroyHandle();
			}
		}

		/// <summary>
		/// Takes the window the test gave the runtime's form away again.
		/// </summary>
		internal static void DestroyHandle()
		{
			typeof(Control).GetMethod("DestroyHandle", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(RuntimeTests.Runtime, null);
		}

		static bool Listed(int uid)
		{
			return FormMain.GetDevicesFromSysTray().Any(d => d.StartsWith("XKDevice|KP-12|1300|" + uid + "|"));
		}

		[Fact]
		public void TwoDevicesWithOneUnitIdGetTheIdChosenInTheArbitratorAndEachItsOwnScript()
		{
			FormMain runtime = RuntimeTests.Runtime;
			string title = null;
			Answer(Step<UIDArbitrator>(box =>
			{
				title = box.Text;
				Find<TextBox>(box, "textBoxUID").Text = "7";
				Click(box, "buttonOK");
			}));
			string folder = Plug("KP-12b", 1);
			try
			{
				Assert.Equal("Unit ID Conflict", title);
				// SetUID: command 189 with the unit ID after it.
				Assert.Contains("00 BD 07 00", File.ReadAllLines(Path.Combine(folder, "output")).Select(r => r.Substring(0, 11)));
				XKDevice first = MW.GetXKDevice(FormMain.XKdevices, 1300, 1, true);
				XKDevice second = MW.GetXKDevice(FormMain.XKdevices, 1300, 7, true);
				Assert.Equal(Path.Combine(MW.MyScriptsPath, "KP-12", "Script_1300_7.mw3"), second.ScriptPath);
				Assert.Contains("{1300, -1, 7}", second.ScriptSource);
				Assert.NotNull(second.ScriptInterface);
				Assert.NotEqual(first.ScriptPath, second.ScriptPath);
			}
			finally
			{
				Unplug(folder, 7);
			}
		}

		[Fact]
		public void OfSeveralConfigurationsAndTemplatesTheOneChosenIsUsed()
		{
			FormMain runtime = RuntimeTests.Runtime;
			string devices = MW.DEVDIRPATH;
			string copy = Path.Combine(Path.GetTempPath(), "runtimejobs-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(copy, "KP-12", "other"));
			Directory.CreateDirectory(Path.Combine(copy, "KP-12b"));
			foreach (string file in Directory.GetFiles(Path.Combine(devices, "KP-12")))
			{
				File.Copy(file, Path.Combine(copy, "KP-12", Path.GetFileName(file)));
				File.Copy(file, Path.Combine(copy, "KP-12b", Path.GetFileName(file)));
			}
			string other = Path.Combine(copy, "KP-12", "other", "Script_1300_template.mw3");
			File.WriteAllText(other, File.ReadAllText(Path.Combine(devices, "KP-12", "Script_1300_template.mw3"), Encoding.Unicode)
				.Replace("key macros", "key macros of the other template"), Encoding.Unicode);
			List<string> listed = new List<string>();
			Action<MultiDeviceSelecter> choose = box =>
			{
				RadioButton[] choices = Find<Panel>(box, "panel1").Controls.OfType<RadioButton>().ToArray();
				listed.AddRange(choices.Select(c => (string)c.Tag));
				choices.First(c => ((string)c.Tag).Contains("KP-12b") || ((string)c.Tag).Contains("other")).Checked = true;
				Click(box, "buttonOK");
			};
			MW.DEVDIRPATH = copy;
			try
			{
				Answer(Step(choose), Step(choose));
				Assert.Equal(Path.Combine(copy, "KP-12b", "KP-12.xml"), FormMain.GetConfigPathFromDevFolder(1300));
				Device device = MWLib.XML.ObjectXMLSerializer<Device>.Load(Path.Combine(copy, "KP-12", "KP-12.xml"));
				object[] args = { device, 1300, 9, Path.Combine(copy, "KP-12"), null, null };
				Call("GenerateScriptFromTemplate", args);
				Assert.Equal(4, listed.Count);
				Assert.Contains("key macros of the other template", File.ReadAllText((string)args[4], Encoding.Unicode));
			}
			finally
			{
				MW.DEVDIRPATH = devices;
			}
		}

		[Fact]
		public void HardwareModeDeviceIsListedAndConvertedFromTheTrayHeader()
		{
			FormMain runtime = RuntimeTests.Runtime;
			string folder = Path.Combine(RuntimeTests.DevicesDir, "KP-12hw");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "device.txt"), "Pid=1301\nHidUsagePage=12\nReadLength=0\nWriteLength=36\n");
			runtime.OnDeviceArrived(1301, EventArgs.Empty);
			try
			{
				ContextMenuStrip menu = Private<ContextMenuStrip>(runtime, "contextMenuStripSysTray");
				ToolStripItem entry = menu.Items.Cast<ToolStripItem>().Single(i => i.Name.StartsWith("XKDevice|KP-12|1301|-1|"));
				Assert.Equal("KP-12 |  (Hardware Mode)", entry.Text);
				// The second time the model's modes have no endpoint 5: the first choice is offered.
				for (int i = 0; i < 2; i++)
				{
					if (i == 1)
						MW.GetXKDevice(FormMain.XKdevices, 1301, -1, true).Modes.ForEach(m => m.Endpoints.ForEach(ep => ep.ID = ep.ID.Replace("5", "6")));
					string endpoints = null;
					Answer(Step<MyMessageBox>(box => Click(box, "btn3")),
						Step<MyMessageBox>(box =>
						{
							endpoints = Find<ComboBox>(box, "comboBox1").Text;
							Click(box, "btn3");
						}));
					menu.Items["toolStripMenuItem_Header"].PerformClick();
					Assert.Equal("1300 | Keyboard | Joystick | Mouse", endpoints);
					// Command 204 with the index of the chosen PID among the model's PIDs.
					Assert.Equal("00 CC 00 00", File.ReadAllLines(Path.Combine(folder, "output")).Last().Substring(0, 11));
				}
			}
			finally
			{
				Directory.Delete(folder, true);
				runtime.OnDeviceRemoved2(1301);
				HideBalloonTip();
			}
			Assert.Null(MW.GetXKDevice(FormMain.XKdevices, 1301, -1, true));
		}

		[Fact]
		public void AnUnplugClosesTheUnitIdDialogWithoutCheckingTheIdLeftInIt()
		{
			FormMain runtime = RuntimeTests.Runtime;
			bool closed = false;
			Answer(Step<UIDArbitrator>(box =>
			{
				Find<TextBox>(box, "textBoxUID").Text = "";
				typeof(UIDArbitrator).GetMethod("OnDeviceRemoved", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { 1300, EventArgs.Empty });
				closed = !box.Visible;
				if (!closed)
					Click(box, "buttonOK");
			}));
			// A box asking for an ID is noted and answered.
			List<string> asked = new List<string>();
			var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (sender, e) =>
			{
				foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name == "MessageBoxForm").ToArray())
				{
					asked.Add(box.Text);
					box.Controls.OfType<Button>().First().PerformClick();
				}
			};
			timer.Start();
			try
			{
				UIDArbitrator.ShowArbitrator(runtime, "1", "", "Unit ID Conflict", "KP-12", "2", new SortedList<string, string> { { "*1", "Script_1300_1.mw3" } });
			}
			finally
			{
				timer.Stop();
				runtime.cancelInitilization = false;
			}
			Assert.Empty(asked);
			Assert.True(closed);
		}

		[Fact]
		public void ActiveWindowChangesReachTheScriptsOnTheFormsThread()
		{
			// The form's window is made on this thread, which pumps its messages as the runtime's does.
			Assert.NotEqual(IntPtr.Zero, RuntimeTests.Runtime.Handle);
			XKDevice xkd = MW.GetXKDevice(FormMain.XKdevices, 1300, 1, true);
			Interfaces.IScript script = xkd.ScriptInterface;
			Listener listener = new Listener();
			Form form = new Form { Text = "RuntimeJobsTests - Active Window", StartPosition = FormStartPosition.Manual, Location = new System.Drawing.Point(100, 100) };
			xkd.ScriptInterface = listener;
			try
			{
				form.Show();
				PIWindow.WindowToFront(form.Handle);
				WaitFor(() => listener.App == "active window");
			}
			finally
			{
				xkd.ScriptInterface = script;
				form.Close();
				DestroyHandle();
			}
			Assert.Equal(Thread.CurrentThread.ManagedThreadId, listener.AppThread);
		}

		[Fact]
		public void MemoryReadsOfAnIdWithNoDeviceGiveNoBuffer()
		{
			Assert.NotNull(RuntimeTests.Runtime);
			int keymapstart = 0, layer2offset = 0;
			Assert.Null(new MW3rPipe().ReadDeviceBuffer_pi3(99, ref keymapstart, ref layer2offset));
			Assert.Null(new MW3rPipe().ReadDeviceBuffer_mw2(99));
		}

		[Fact]
		public void Mw2WriteRewritesTheMemoryAsFarAsTheUnitsFirstDataReplyReaches()
		{
			Assert.NotNull(RuntimeTests.Runtime);
			XKDevice xkd = MW.GetXKDevice(FormMain.XKdevices, 1300, 1, true);
			string stub = Path.Combine(RuntimeTests.DevicesDir, "KP-12");
			string replies = File.ReadAllText(Path.Combine(stub, "replies"));
			// An MW2 unit answers the read (feature report 2, command 191) with data replies (ID 3:
			// count, address low and high, the bytes) and then another report: here 4 bytes at 4000.
			File.AppendAllText(Path.Combine(stub, "replies"), "02 BF => 03 04 A0 0F 11 22 33 44\n02 BF => 02 00\n");
			byte[] report = new byte[FormMain.PIEdevices[xkd.DevID].ReadLength];
			while (FormMain.PIEdevices[xkd.DevID].ReadData(ref report) == 0) { }
			int before = File.ReadAllLines(Path.Combine(stub, "output")).Length;
			// The device as the editor sends it, here with no hardware macros.
			xkd.Type = (int)DeviceType.MW2;
			xkd.XKControl.XKbutton.ForEach(b => b.MacroHW_scr = new List<Macro>());
			try
			{
				new MW3rPipe().WriteDeviceBuffer(xkd, null);
			}
			finally
			{
				xkd.Type = (int)DeviceType.PI3_uCot;
				xkd.XKControl.XKbutton.ForEach(b => b.MacroHW_scr = null);
				File.WriteAllText(Path.Combine(stub, "replies"), replies);
			}
			Assert.Contains("02 BC A0 0F", File.ReadAllLines(Path.Combine(stub, "output")).Skip(before).Select(r => r.Substring(0, 11)));
		}

		/// <summary>
		/// Writes an editor stand-in into folder: it notes its arguments in the file "started" and
		/// waits until it is ended.
		/// </summary>
		static void WriteEditorStandIn(string folder)
		{
			AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("EditorStandIn"), AssemblyBuilderAccess.Save, folder);
			ModuleBuilder module = assembly.DefineDynamicModule("EditorStandIn", "MacroWorks 3g.exe");
			TypeBuilder type = module.DefineType("Editor");
			MethodBuilder main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), new[] { typeof(string[]) });
			ILGenerator il = main.GetILGenerator();
			il.Emit(OpCodes.Ldstr, "started");
			il.Emit(OpCodes.Ldstr, " ");
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Call, typeof(string).GetMethod("Join", new[] { typeof(string), typeof(string[]) }));
			il.Emit(OpCodes.Call, typeof(File).GetMethod("WriteAllText", new[] { typeof(string), typeof(string) }));
			il.Emit(OpCodes.Ldc_I4_M1);
			il.Emit(OpCodes.Call, typeof(Thread).GetMethod("Sleep", new[] { typeof(int) }));
			il.Emit(OpCodes.Ret);
			type.CreateType();
			assembly.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
			assembly.Save("MacroWorks 3g.exe");
		}

		[Fact]
		public void TrayHeaderAndDeviceEntriesStartTheEditorLeftClickOpensTheMenuAndAboutShows()
		{
			FormMain runtime = RuntimeTests.Runtime;
			ContextMenuStrip menu = Private<ContextMenuStrip>(runtime, "contextMenuStripSysTray");
			XKDevice xkd = MW.GetXKDevice(FormMain.XKdevices, 1300, 1, true);
			ToolStripItem entry = menu.Items.Cast<ToolStripItem>().Single(i => i.Name.StartsWith("XKDevice|KP-12|1300|1|"));
			string started = Path.Combine(Path.GetTempPath(), "runtimejobs-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(started);
			WriteEditorStandIn(started);
			string programFolder = Environment.CurrentDirectory;
			Environment.CurrentDirectory = started;
			try
			{
				Action[] clicks = {
					() => menu.Items["toolStripMenuItem_Header"].PerformClick(),
					() => entry.PerformClick(),
					() => Call("sysTrayIcon_MouseDoubleClick", null, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0)) };
				foreach (Action click in clicks)
				{
					click();
					try
					{
						WaitFor(() => File.Exists("started") && File.ReadAllText("started") != "");
						Assert.Equal(Process.GetCurrentProcess().Id.ToString(), File.ReadAllText("started"));
						Assert.Same(xkd, FormMain.selecteDevice);
						Assert.True(xkd.GUIOpen);
					}
					finally
					{
						File.Delete("started");
						FormMain.MW3gProc?.Kill();
					}
					WaitFor(() => FormMain.MW3gProc == null);
				}
			}
			finally
			{
				Environment.CurrentDirectory = programFolder;
			}

			// A left click opens the menu too.
			Call("sysTrayIcon_MouseClick", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
			Assert.True(menu.Visible);
			menu.Close();

			List<string> shown = new List<string>();
			Action<Form> ok = box =>
			{
				shown.Add(box.Text);
				box.Controls.OfType<Button>().Single().PerformClick();
			};
			Answer(MessageBoxStep(ok));
			menu.Items["toolStripMenuItem_About"].PerformClick();
			Answer(MessageBoxStep(ok));
			menu.Items["toolStripMenuItem_Version"].PerformClick();
			Assert.Equal(new[] { "About", "About" }, shown);
		}

		/// <summary>
		/// Runs the test method in a child process, as its own program with its own pipes and lock in
		/// a new TMPDIR (returned), on the stub devices of the folder devices, with RUNTIMEJOBS_CHILD
		/// set; the child's asserts decide.
		/// </summary>
		static string Child(string method, string devices)
		{
			string temp = Path.Combine(Path.GetTempPath(), "runtimejobs-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(temp);
			ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" -method {2}.{3} -noshadow",
				Environment.GetCommandLineArgs()[0], typeof(RuntimeJobsTests).Assembly.Location, typeof(RuntimeJobsTests).FullName, method));
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.EnvironmentVariables["RUNTIMEJOBS_CHILD"] = "1";
			start.EnvironmentVariables["TMPDIR"] = temp;
			start.EnvironmentVariables["PIEHID_STUB_DIR"] = devices;
			StringBuilder output = new StringBuilder();
			using (Process child = Process.Start(start))
			{
				child.OutputDataReceived += (s, e) => output.AppendLine(e.Data);
				child.BeginOutputReadLine();
				if (!child.WaitForExit(60000))
					child.Kill();
				Assert.True(child.HasExited, output.ToString());
				Assert.True(child.ExitCode == 0, output.ToString());
			}
			return temp;
		}

		[Fact]
		public void ExitEndsTheProgramCleanly()
		{
			if (Environment.GetEnvironmentVariable("RUNTIMEJOBS_CHILD") != null)
			{
				// The child: the program as Program.Main runs it, with its Exit entry clicked and
				// confirmed once it shows.
				Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
				MW.MyScriptsPath = Path.Combine(Path.GetTempPath(), "Scripts");
				Answer(Step<FormMain>(form => Private<ToolStripMenuItem>(form, "toolStripMenuItem_Exit").PerformClick()),
					Step<MyMessageBox>(box => Click(box, "btn3")));
				typeof(FormMain).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
				Assert.Fail("The program ended without Exit.");
			}
			string temp = Child("ExitEndsTheProgramCleanly", RuntimeTests.CopyDevices());
			// The single-instance lock is free for the next start.
			using (FileStream lockFile = new FileStream(Path.Combine(temp, "MacroWorks3r.lock"), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
			{
				lockFile.Lock(0, 1);
			}
		}

		[Fact]
		public void WithNoDeviceTheEditorOpensAndShowsTheDeviceThatArrives()
		{
			if (Environment.GetEnvironmentVariable("RUNTIMEJOBS_CHILD") != null)
			{
				// The child: the runtime started with -g and no device, from the program folder.
				Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
				MW.MyScriptsPath = Path.Combine(Path.GetTempPath(), "Scripts");
				FormMain runtime = new FormMain(new[] { "-g" });
				try
				{
					WaitFor(() => PIWindow.OpenWindows.Any(w => w.Text == "MW3 Editor" && w.ProcessID == FormMain.MW3gProc?.Id));
					Assert.Null(FormMain.selecteDevice);
					string devices = Environment.GetEnvironmentVariable("PIEHID_STUB_DIR");
					foreach (string file in Directory.GetFiles(Path.Combine(RuntimeTests.CopyDevices(), "KP-12")))
					{
						Directory.CreateDirectory(Path.Combine(devices, "KP-12"));
						File.Copy(file, Path.Combine(devices, "KP-12", Path.GetFileName(file)));
					}
					runtime.OnDeviceArrived(1300, EventArgs.Empty);
					// The editor selects the device it was sent.
					WaitFor(() => FormMain.selecteDevice != null && FormMain.selecteDevice.UID == 1);
				}
				finally
				{
					FormMain.MW3gProc?.Kill();
					// Takes down the arrival's balloon tip (see HideBalloonTip).
					Private<NotifyIcon>(runtime, "sysTrayIcon").Visible = false;
				}
				return;
			}
			string empty = Path.Combine(Path.GetTempPath(), "runtimejobs-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(empty);
			Child("WithNoDeviceTheEditorOpensAndShowsTheDeviceThatArrives", empty);
		}

		[Fact]
		public void PluginsInThePluginFolderAreFoundAndScriptsLoadAndUnloadThem()
		{
			FormMain runtime = RuntimeTests.Runtime;
			string plugin = Path.Combine(MW.STARTDIR, "Plugins", "TestPlugin.dll");
			// The watcher hands its events to the form's window, which the running program has;
			// the test's form gets one for this test.
			Assert.NotEqual(IntPtr.Zero, runtime.Handle);
			try
			{
				File.Copy(typeof(Interfaces.IScript).Assembly.Location, plugin, true);
				WaitFor(() => FormMain.Plugins.Any(p => p.AssemblyPath == plugin));
				File.Delete(plugin);
				WaitFor(() => FormMain.Plugins.Count == 0);
			}
			finally
			{
				File.Delete(plugin);
				DestroyHandle();
			}

			XKDevice xkd = MW.GetXKDevice(FormMain.XKdevices, 1300, 1, true);
			Interfaces.IScript script = xkd.ScriptInterface;
			string source = xkd.ScriptSource;
			string path = typeof(Assert).Assembly.Location;
			string load = File.ReadAllText(Path.Combine(MW.DEVDIRPATH, "KP-12", "Script_1300_template.mw3"), Encoding.Unicode)
				.Replace("%PID%", "1300").Replace("%UID%", "1");
			load = Regex.Replace(load, "Case 1001 .*\r\n.*\r\n", "$0MW3.LoadAssembly(MyDevice, \"" + path + "\")\r\n");
			load = Regex.Replace(load, "Case 1002 .*\r\n.*\r\n", "$0MW3.UnloadAssembly(MyDevice, \"" + path + "\")\r\n");
			try
			{
				Assert.Null(FormMain.BuildDeviceScript(ref xkd, load));
				xkd.ScriptInterface.XKEvent(1001, true, 0, 0, 0);
				Assert.Equal(path, FormMain.Plugins.Single().AssemblyPath);
				xkd.ScriptInterface.XKEvent(1002, true, 0, 0, 0);
				Assert.Empty(FormMain.Plugins);
			}
			finally
			{
				xkd.ScriptInterface = script;
				xkd.ScriptSource = source;
			}
		}

		[Fact]
		public void DeviceArrivalAndRemovalReEnumerateAndTellTheScripts()
		{
			FormMain runtime = RuntimeTests.Runtime;
			Listener listener = new Listener();
			FormMain.GenericScripts.Add(new GenericScript { ScriptInterface = listener });
			try
			{
				string folder = Plug("KP-12c", 3);
				Assert.True(Listed(3));
				Unplug(folder, 3);
				Assert.Equal(new[] { "arrived 1300,-1,3", "removed 1300,-1,3" }, listener.Heard);
				// The removal was handled on the form's thread.
				Assert.Equal(Thread.CurrentThread.ManagedThreadId, listener.Thread);
			}
			finally
			{
				FormMain.GenericScripts.Clear();
			}
		}

		[Fact]
		public void PowerAndSessionEventsReachTheScripts()
		{
			FormMain runtime = RuntimeTests.Runtime;
			XKDevice xkd = MW.GetXKDevice(FormMain.XKdevices, 1300, 1, true);
			Interfaces.IScript script = xkd.ScriptInterface;
			Listener listener = new Listener();
			xkd.ScriptInterface = listener;
			try
			{
				Call("PowerModeChanged", null, new PowerModeChangedEventArgs(PowerModes.Suspend));
				Call("PowerModeChanged", null, new PowerModeChangedEventArgs(PowerModes.Resume));
				Call("PowerModeChanged", null, new PowerModeChangedEventArgs(PowerModes.StatusChange));
				Call("SessionEnding", null, new SessionEndingEventArgs(SessionEndReasons.Logoff));
				Call("SessionEnding", null, new SessionEndingEventArgs(SessionEndReasons.SystemShutdown));
			}
			finally
			{
				xkd.ScriptInterface = script;
			}
			Assert.Equal(new[] { "power 1", "power 0", "power 2", "power 3" }, listener.Heard);
		}
	}
}
