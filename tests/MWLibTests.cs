/*
 * Checks the library's static helpers against the KP-12 definition and script template found under
 * MW.DEVDIRPATH. The XML definition is loaded into a Device, which is then turned into report and
 * descriptor tables. The template is filled for PID 1300 and unit 7, and the filled script is
 * searched for key sections. Other tests cover script files written as UTF-16 with locking and
 * backup, hardware macro lines turned into hex bytes, and a missing interface member inserted
 * after a compile error. Device lookups and a data-contract round trip use XKDevice objects built
 * inside the test. Tests that write files use a fresh temp folder, so runs do not share files.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using MWLib;
using Xunit;

namespace Tests
{
	public class MWLibTests
	{
		/// <summary>
		/// Both paths are fixed when the class loads, so MW.DEVDIRPATH must already point at a
		/// folder containing KP-12.
		/// </summary>
		static readonly string DefinitionPath = Path.Combine(MW.DEVDIRPATH, "KP-12", "KP-12.xml");
		static readonly string TemplatePath = Path.Combine(MW.DEVDIRPATH, "KP-12", "Script_1300_template.mw3");

		static Device LoadDefinition()
		{
			return XML.ObjectXMLSerializer<Device>.Load(DefinitionPath);
		}

		static string TempFile(string name)
		{
			// The "N" GUID format gives 32 hex digits with no dashes, so each call gets its own
			// folder. Only the folder is created, not the file.
			string dir = Path.Combine(Path.GetTempPath(), "mwlibtests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, name);
		}

		static string FilledTemplate(Device device, bool fromDeviceTemplate)
		{
			// The 1300 and 7 passed here reappear in the "{1300, -1, 7}" line that
			// TemplateIsFilledForTheDevice checks.
			using (StreamReader r = new StreamReader(TemplatePath, Encoding.Unicode))
				return MW.FillScripTemplate(r, device, 1300, 7, fromDeviceTemplate);
		}

		[Fact]
		public void ShippedDefinitionLoadsWithItsControlsAndReportTables()
		{
			Device device = LoadDefinition();
			Assert.Equal("KP-12", device.Name);
			// The mode with PID 1300 is found by name, and that name must parse as the DeviceMode
			// value OpenMode.
			Assert.Equal(DeviceMode.OpenMode, (DeviceMode)Enum.Parse(typeof(DeviceMode), device.modes.Find(m => m.PID == 1300).Name));
			Assert.Equal(12, device.input.generalData.buttons.Count);
			Assert.Equal(new ushort[] { 3001, 3002 }, device.output.SetLed.ControlBytes.ConvertAll(c => c.Cid));
			Assert.Equal(24, device.output.SetBacklightP3.ControlBytes.Count);

			XKDevice xkd = new XKDevice();
			// Each call fills a table of xkd through its ref argument. The tables are keyed by the
			// name of the OutputReport or InputReport value.
			MW.GetOutputReportsFromConfig(device, ref xkd.OutputType.OutputReport);
			MW.GetInputReportsFromConfig(device, ref xkd.InputType.InputReport);
			MW.GetDescriptorDataFromConfig(device, ref xkd.DescriptorData);
			OutputBytes green = xkd.OutputType.OutputReport[OutputReport.LED_BITMAP_GREEN.ToString()];
			Assert.Equal(new[] { 179, 6 }, green.CommandBytes.ConvertAll(c => c.Value));
			Assert.Equal(214, xkd.OutputType.OutputReport[OutputReport.SendDescriptor.ToString()].CommandBytes[0].Value);
			Assert.Equal(14, xkd.OutputType.OutputReport[OutputReport.Absolute.ToString()].ControlBytes.Count);
			// The "214" at index 2 is the same value as the descriptor command's first byte
			// checked above.
			Assert.Equal("214", xkd.InputType.InputReport[InputReport.Descriptor.ToString()][2]);
			// The PI3 buffer code reads Keymapstart, Layer2offset, MaxColumns/MaxAddress in this order.
			Assert.Equal(new[] { "Keymapstart", "Layer2offset", "MaxColumns", "MaxAddressLSB", "MaxAddressMSB" },
				xkd.DescriptorData.GetRange(0, 5).ConvertAll(d => d.Name));
		}

		[Fact]
		public void InputReportsAreClassifiedByTheirMarkingBytes()
		{
			Device device = LoadDefinition();
			// Each report is 33 bytes. Only the marking bytes are set, and these decide the type
			// returned.
			byte[] keys = new byte[33];
			keys[1] = 7;
			keys[3] = 0x01;
			byte[] descriptor = new byte[33];
			// Byte 2 set to 214 matches the Descriptor entry, while 99 in the same place matches
			// nothing and gives Unknown.
			descriptor[2] = 214;
			byte[] other = new byte[33];
			other[2] = 99;
			Assert.Equal(InputReport.Switch, MW.GetInputReportType(device, keys));
			Assert.Equal(InputReport.Descriptor, MW.GetInputReportType(device, descriptor));
			Assert.Equal(InputReport.Unknown, MW.GetInputReportType(device, other));
		}

		[Fact]
		public void DeviceNameAndHardwareModeComeFromTheModePid()
		{
			Assert.Equal("KP-12", MW.GetDeviceName(1300));
			Assert.Equal(-1, MW.isMW2HWModeDev(1300));
			Assert.Equal(2, MW.isMW2HWModeDev(1301));
			// An unknown PID gives an empty string, not null.
			Assert.Equal("", MW.GetDeviceName(4242));
		}

		[Fact]
		public void DefinitionImagesResolveInTheDeviceFolder()
		{
			string folder = Path.GetDirectoryName(DefinitionPath);
			// The image name found in the folder is resolved to a full path, and the image must be
			// 200 pixels wide.
			string image = MW.ValidateImagePath(folder, MW.LookupDeviceImage(folder));
			using (Image i = Image.FromFile(image))
				Assert.Equal(200, i.Width);
			Assert.True(File.Exists(MW.ValidateImagePath2("key.png", folder)));
			// With no folder, the result is null.
			Assert.Null(MW.ValidateImagePath2("key.png", null));
		}

		[Fact]
		public void TemplateIsFilledForTheDevice()
		{
			Device device = LoadDefinition();
			List<string> lines = Util.SplitScrLines(FilledTemplate(device, true));
			int tag8 = lines.FindIndex(new stringMatcher("[MWTAG8]").Match);
			Assert.Contains("{1300, -1, 7}", lines[tag8]);
			// No "%" left means every placeholder was replaced.
			Assert.DoesNotContain(lines, l => l.Contains("%"));

			// A generic template gets one Case per key of the definition.
			string generic = "Select Case CID\r\n\t\t%KEYCASES%\r\nEnd Select";
			// Passing false fills %KEYCASES% with one Case per button: 12, matching the
			// definition's button count. The two tabs before the placeholder stay in front of each
			// Case.
			string filled = MW.FillScripTemplate(new StreamReader(new MemoryStream(Encoding.Unicode.GetBytes(generic)), Encoding.Unicode), device, 1300, 7, false);
			List<string> cases = Util.SplitScrLines(filled).FindAll(l => l.TrimStart().StartsWith("Case "));
			Assert.Equal(12, cases.Count);
			Assert.Equal("\t\tCase 1001 'Button 1", cases[0]);
		}

		[Fact]
		public void ScriptsAreWrittenAndReadAsUtf16AlsoWhileLocked()
		{
			string path = TempFile(Path.Combine("KP-12", "Script_1300_7.mw3"));
			string text = "' [MWTAG1]\r\n\tDim MyDevice As Integer() = {1300, -1, 7} 'Device Descriptor [MWTAG8]\r\nEnd Class";
			MW.ScriptFileWrite(path, false, Encoding.Unicode, text);
			// FF FE is the UTF-16 little-endian byte order mark that Encoding.Unicode writes.
			Assert.Equal(new byte[] { 0xFF, 0xFE }, new List<byte>(File.ReadAllBytes(path)).GetRange(0, 2).ToArray());
			Assert.Equal(text, MW.GetScriptSource(path));

			XKDevice xkd = new XKDevice() { ScriptPath = path };
			// While locked, another writer gets an IOException, but ScriptFileWrite can still
			// replace the text. With ScriptBackup.Backup, the text passed before it is saved
			// beside the script as Script_1300_7_backup.mw3.
			MW.LockScriptFile(ref xkd);
			try
			{
				Assert.Throws<IOException>(() => new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite).Dispose());
				MW.ScriptFileWrite(path, false, Encoding.Unicode, "short", text, MW.ScriptBackup.Backup);
				Assert.Equal("short", MW.GetScriptSource(path));
			}
			finally
			{
				MW.UnlockScriptFile(ref xkd);
			}
			Assert.Equal(text, MW.GetScriptSource(Path.Combine(Path.GetDirectoryName(path), "Script_1300_7_backup.mw3")));
		}

		[Fact]
		public void SectionIndexesSpanTheBodyOfAKeyCase()
		{
			List<string> script = Util.SplitScrLines(FilledTemplate(LoadDefinition(), true));
			int start = -1, end = -1;
			// start and end come back as the index of the Case 1002 line and the last line of its
			// body. Here the body is three lines and is followed directly by Case 1003.
			MW.UpdateSectionIndexes(null, null, script, 1002, ref start, ref end);
			Assert.StartsWith("\t\tCase 1002", script[start]);
			Assert.Equal(start + 3, end);
			Assert.StartsWith("\t\tCase 1003", script[end + 1]);

			MW.UpdateSectionIndexes(null, null, script, 1012, ref start, ref end);
			// The last key's section ends just before End Select.
			Assert.StartsWith("\t\tEnd Select", script[end + 1]);

			// With its body removed, the section collapses to its Case line, so start equals end.
			script.RemoveRange(start + 1, end - start);
			MW.UpdateSectionIndexes(null, null, script, 1012, ref start, ref end);
			Assert.Equal(start, end);
		}

		[Fact]
		public void HardwareMacroLinesBecomeDeviceBytes()
		{
			XKDevice xkd = new XKDevice();
			xkd.XKControl.XKbacklight.Add(new XKBacklight() { CID = 11002, Val = 33 });
			List<string> core = new List<string>()
			{
				"'<Keys[a]>",
				"MW3.sendScanCode(\"30:1,30:0\")",
				"HW.insertDelay(500)",
				"HW.SetGreenLED(1)",
				"HW.WriteLCD(\"Hi, there\",1,0)",
				"HW.SetSingleBacklightLED(2, 1, 128)",
				"HW.sendJoystickButton(2, 0)",
				"MW3.sendUnicodeString(\"A\")",
			};
			string hex = "";
			// The range 0 to core.Count covers every line. In the expected hex, "Hi, there"
			// appears as its ASCII bytes padded with spaces (20) to 16 characters, and the 128 of
			// SetSingleBacklightLED appears as 80.
			MW.HWMacroToHex(core, null, ref hex, 0, core.Count, xkd);
			Assert.Equal("04 FE 04 FD 32 FC 03 B3 06 01 FC 13 CE 01 00 48 69 2C 20 74 68 65 72 65 20 20 20 20 20 20 20 " +
				"FC 03 B5 21 80 E8 81 E1 04 FE 04 FE E1", hex);

			// A key's macro on one layer: press length, release length, press bytes, release bytes.
			string macro = "";
			// The press bytes "1E FE 1E" are 3 bytes, so the press length is 03. The empty release
			// gives 00, and the press bytes follow. With both empty, only "00 00" remains.
			Util.BuildLayerMacro("1E FE 1E", "", ref macro);
			Assert.Equal("03 00 1E FE 1E", macro);
			Util.BuildLayerMacro("", "", ref macro);
			Assert.Equal("00 00", macro);
		}

		[Fact]
		public void MissingScriptMemberIsAddedForCompileErrorBC30149()
		{
			string path = TempFile("Script_1300_7.mw3");
			XKDevice xkd = new XKDevice() { ScriptPath = path, ScriptSource = "Public Class Script\r\n\tImplements IScript\r\nEnd Class" };
			// BC30149 is the error raised when an interface member is missing. Its message names
			// the member to add, here ScriptUnload.
			CompilerError error = new CompilerError(path, 2, 1, "BC30149",
				"Class 'Script' must implement 'Function ScriptUnload() As Boolean' for interface 'IScript'.");
			// The stub is inserted just before End Class, and the new source is also written to
			// ScriptPath, as the next assert reads back.
			MW.UpdateScriptForError(ref xkd, error);
			Assert.Equal("Public Class Script\r\n\tImplements IScript\r\n\tPublic Function ScriptUnload() As Boolean Implements IScript.ScriptUnload\r\n\tEnd Function\r\nEnd Class",
				xkd.ScriptSource);
			Assert.Equal(xkd.ScriptSource, MW.GetScriptSource(path));
		}

		[Fact]
		public void UserSettingsAreReadFromTheSettingsTemplate()
		{
			// The settings template is read from an MW3r folder beside STARTDIR.
			string template = Path.Combine(MW.STARTDIR, "..", "MW3r", "AppSettingTemplate.xml");
			Font font;
			string usagePage, logType;
			bool hwMode, wizards, advEditor;
			MW.LoadUserAppSetting(template, out font, out usagePage, out logType, out hwMode, out wizards, out advEditor);
			Assert.Equal(8.25f, font.Size);
			Assert.Equal("Normal", usagePage);
			Assert.Equal("1", logType);
			Assert.True(hwMode && wizards && advEditor);
		}

		[Fact]
		public void DeviceLookupsTellConnectedFromKnownDevices()
		{
			List<XKDevice> devices = new List<XKDevice>()
			{
				new XKDevice() { PID = 1300, UID = 7, DevID = -1, Online = true },
				new XKDevice() { PID = 1300, UID = 8, DevID = 0, Online = true },
			};
			// The DevID -1 entry is found only by GetXKDevice2. The one-int overload and the PID,
			// UID, DevID overload both find the DevID 0 entry.
			Assert.Null(MW.GetXKDevice(devices, 1300, 7, true));
			Assert.Same(devices[0], MW.GetXKDevice2(devices, 1300, 7, true));
			Assert.Same(devices[1], MW.GetXKDevice(devices, 0));
			Assert.Same(devices[1], MW.GetXKDevice(devices, 1300, 8, 0));
		}

		[Fact]
		public void LoadedDeviceCrossesThePipeWithoutItsScript()
		{
			Device device = LoadDefinition();
			XKDevice xkd = new XKDevice() { PID = 1300, UID = 7, DeviceMode = DeviceMode.HW, ScriptInterface = new NullScript() };
			MW.GetOutputReportsFromConfig(device, ref xkd.OutputType.OutputReport);
			xkd.XKControl.XKbutton.Add(new XKButton() { CID = 1001, BS = ButtonState.xUP, MacroSW = new List<Macro>() { new Macro() { Layer = Scope.LayerDefault_SW, App = Scope.AppDefault_SW } } });
			xkd.XKControl.XKscroller.Add(new XKScroller() { CID = 2001, Value = 3 });

			// After the round trip, the script interface comes back null, HW reads as
			// HardwareMode, xUP reads as OFF, and the scroller value and report table survive.
			DataContractSerializer serializer = new DataContractSerializer(typeof(XKDevice));
			MemoryStream ms = new MemoryStream();
			serializer.WriteObject(ms, xkd);
			ms.Position = 0;
			XKDevice copy = (XKDevice)serializer.ReadObject(ms);
			Assert.Null(copy.ScriptInterface);
			Assert.Equal(DeviceMode.HardwareMode, copy.DeviceMode);
			Assert.Equal(ButtonState.OFF, copy.XKControl.XKbutton[0].BS);
			Assert.Equal("Default", copy.XKControl.XKbutton[0].MacroSW[0].Layer.DisplayName);
			Assert.Equal(3, copy.XKControl.XKscroller[0].Value);
			Assert.Equal(179, copy.OutputType.OutputReport["LED_BITMAP_GREEN"].CommandBytes[0].Value);
		}

		/// <summary>
		/// Every member is empty and ScriptUnload returns false; it serves only as a non-null
		/// script interface before serializing.
		/// </summary>
		class NullScript : Interfaces.IScript
		{
			public void Initialize(Interfaces.MW3 host) { }
			public void ScriptLoad() { }
			public bool ScriptUnload() { return false; }
			public void DeviceChange(int[] DevInfo, bool Arrived) { }
			public void ActiveAppChange(string WindowCaption, string ProcessName) { }
			public void XKEvent(int CID, bool State, int TimerCounter, long TimeStamp, int Val) { }
			public void XKAnalogEvent(int CID, int[] Value, int TimerCounter, long TimeStamp, int Val) { }
			public void XKStringEvent(int CID, string Value, int TimerCounter, long TimeStamp, int Val) { }
			public void SysPowerChange(int Mode) { }
		}
	}
}
