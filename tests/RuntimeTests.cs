using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MW3r;
using MWLib;
using Xunit;

namespace Tests
{
	public class RuntimeTests
	{
		/// <summary>
		/// A copy of the stub device folder tests/data/devices (the stub writes the device's output
		/// file into it).
		/// </summary>
		internal static string CopyDevices()
		{
			string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "tests", "data", "devices");
			string target = Path.Combine(Path.GetTempPath(), "runtimetests-" + Guid.NewGuid().ToString("N"));
			foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			{
				string copy = Path.Combine(target, file.Substring(source.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			return target;
		}

		/// <summary>
		/// The runtime as Program.Main starts it, on a copy of tests/data/devices (DevicesDir), with
		/// the program folder as working directory and the scripts in a new folder. FormMain keeps its
		/// state in statics, so one is started per test run and shared by the tests that need it.
		/// </summary>
		internal static FormMain Runtime
		{
			get { return runtime.Value; }
		}

		internal static string DevicesDir;

		static readonly Lazy<FormMain> runtime = new Lazy<FormMain>(() =>
		{
			Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
			DevicesDir = CopyDevices();
			Environment.SetEnvironmentVariable("PIEHID_STUB_DIR", DevicesDir);
			MW.MyScriptsPath = Path.Combine(Path.GetTempPath(), "runtimetests-" + Guid.NewGuid().ToString("N"));
			// A 3.0 script at the top of the scripts folder, of a unit ID no other test reaches, with
			// a key-capture tag pair and a RunApp with the old Switch argument.
			string old = File.ReadAllText(Path.Combine(MW.DEVDIRPATH, "KP-12", "Script_1300_template.mw3"), Encoding.Unicode)
				.Replace("%PID%", "1300").Replace("%UID%", "42");
			old = Regex.Replace(old, "Case 1001 .*\r\n.*\r\n", "$0'<\"a\">\r\nMW3.sendScanCode(\"30:1,30:0\")\r\n'</\"a\">\r\nMW3.RunApp(\"xterm\",Switch)\r\n");
			Directory.CreateDirectory(MW.MyScriptsPath);
			File.WriteAllText(Path.Combine(MW.MyScriptsPath, "Script_1300_42.mw3"), old, Encoding.Unicode);
			return new FormMain(new string[0]);
		});

		[Fact]
		public void StartListsTheStubDeviceAndLoadsItsScriptFromTheTemplate()
		{
			Assert.NotNull(Runtime);
			XKDevice xkd = MW.GetXKDevice(FormMain.XKdevices, 1300, 1, true);
			Assert.NotNull(xkd);
			Assert.Equal(Path.Combine(MW.MyScriptsPath, "KP-12", "Script_1300_1.mw3"), xkd.ScriptPath);
			Assert.NotNull(xkd.ScriptInterface);
			Assert.Contains("XKDevice|KP-12|1300|1|0|OpenMode| (Open Mode)", FormMain.GetDevicesFromSysTray());
			Assert.Equal(CommunicationState.Opened, FormMain.MW3rHost.State);
		}

		[Fact]
		public void ScriptCompileGivesErrorsWithTheirLineAndNumberAndNoWarnings()
		{
			CompilerResults ok = FormMain.CompileScript(
				"Imports Interfaces\r\nPublic Class S\r\n\tSub X()\r\n\t\tDim unused As Integer\r\n\tEnd Sub\r\nEnd Class\r\n");
			Assert.Empty(ok.Errors);
			Assert.NotNull(ok.CompiledAssembly.GetType("S"));

			CompilerResults bad = FormMain.CompileScript(
				"Public Class S\r\n\tSub X()\r\n\t\tDim a As Integer = b\r\n\tEnd Sub\r\nEnd Class\r\n");
			CompilerError error = Assert.Single(bad.Errors.Cast<CompilerError>());
			Assert.Equal(3, error.Line);
			Assert.Equal("BC30451", error.ErrorNumber);
		}

		[Fact]
		public void DeviceChangeMessagesRaiseArrivalAndRemovalWithThePid()
		{
			usb notifier = new usb();
			List<string> seen = new List<string>();
			notifier.OnDeviceArrived += (sender, e) => seen.Add("arrived " + sender);
			notifier.OnDeviceRemoved += (sender, e) => seen.Add("removed " + sender);

			// DEV_BROADCAST_DEVICEINTERFACE: size, type 5 (device interface), reserved, class GUID, path.
			string path = @"\\?\HID#VID_05F3&PID_0514&MI_00#7&2a6b3c1&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";
			IntPtr broadcast = Marshal.AllocHGlobal(28 + 2 * (path.Length + 1));
			try
			{
				Marshal.WriteInt32(broadcast, 0, 28 + 2 * (path.Length + 1));
				Marshal.WriteInt32(broadcast, 4, 5);
				Marshal.Copy(new Guid("4d1e55b2-f16f-11cf-88cb-001111000030").ToByteArray(), 0, broadcast + 12, 16);
				Marshal.Copy((path + "\0").ToCharArray(), 0, broadcast + 28, path.Length + 1);
				Message arrival = Message.Create(IntPtr.Zero, 0x0219, new IntPtr(0x8000), broadcast);
				Message removal = Message.Create(IntPtr.Zero, 0x0219, new IntPtr(0x8004), broadcast);
				notifier.ParseMessages(ref arrival);
				notifier.ParseMessages(ref removal);
				// Another kind of device (type 2, a volume) is not reported.
				Marshal.WriteInt32(broadcast, 4, 2);
				notifier.ParseMessages(ref arrival);
			}
			finally
			{
				Marshal.FreeHGlobal(broadcast);
			}
			Assert.Equal(new[] { "arrived 1300", "removed 1300" }, seen);
		}
	}
}
