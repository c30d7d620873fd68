using System;
using System.Collections.Generic;
using System.ServiceModel;
using MWLib;

namespace MW3r
{
	/// <summary>
	/// The service the editor calls over the pipe. Each call is handed to the runtime's own
	/// members; a device sent by the editor is a copy, so the runtime's device with the same PID,
	/// UID and DevID is looked up where the runtime's state is meant.
	/// </summary>
	[ServiceBehavior(MaxItemsInObjectGraph = Int32.MaxValue)]
	public class MW3rPipe : IMacroWorks3r
	{
		#region Pipe methods
		private static XKDevice RuntimeDevice(XKDevice xkd)
		{
			return MW.GetXKDevice(FormMain.XKdevices, xkd.PID, xkd.UID, xkd.DevID);
		}

		public void SetSelectedDevice(XKDevice xkd)
		{
			FormMain.selecteDevice = RuntimeDevice(xkd);
		}

		/// <summary>
		/// PID, UID and DevID of the selected device, or null when none is selected.
		/// </summary>
		public string[] GetSelectedDeviceInfo()
		{
			XKDevice xkd = FormMain.selecteDevice;
			if (xkd == null)
			{
				return null;
			}
			return new string[] { xkd.PID.ToString(), xkd.UID.ToString(), xkd.DevID.ToString() };
		}

		public XKDevice GetXKDevice(int pid, int uid, int devid)
		{
			return MW.GetXKDevice(FormMain.XKdevices, pid, uid, devid);
		}

		public List<string> GetAllDeviceInfo()
		{
			return FormMain.GetDevicesFromSysTray();
		}

		public SortedList<string, string> GetAllDeviceInfoForAdvEditor()
		{
			return FormMain.GetDevicesForAdvEditor();
		}

		public void updateProgramming(bool state)
		{
			FormMain.programming = state;
		}

		/// <summary>
		/// Takes the script the editor saved and, when it changed, compiles and loads it again
		/// with the key settings it declares, as at start.
		/// </summary>
		public XKDevice UpdateSelectedDevice(XKDevice xkd, Boolean scriptUpdated)
		{
			XKDevice device = RuntimeDevice(xkd);
			if (scriptUpdated)
			{
				device.ScriptSource = MW.GetScriptSource(device.ScriptPath);
				FormMain.BuildDeviceScript(ref device, true);
				FormMain.InitializeMultiKeys(ref device);
				FormMain.InitializeRestrictedKeys(ref device);
				FormMain.InitializeKeyBlockers(ref device);
			}
			return device;
		}

		public void UpdateButtonStates(XKDevice xkd, int cid1, int cid2, Boolean ProgWndOpen1, Boolean ProgWndOpen2)
		{
			UpdateButtonState(xkd, cid1, ProgWndOpen1);
			UpdateButtonState(xkd, cid2, ProgWndOpen2);
		}

		/// <summary>
		/// Marks the key as held while its programming window is open in the editor.
		/// </summary>
		public void UpdateButtonState(XKDevice xkd, int cid, Boolean ProgWndOpen)
		{
			XKButton xkbutton = MW.GetXKButton(RuntimeDevice(xkd), (ushort)cid);
			if (xkbutton != null)
			{
				xkbutton.Pressed = ProgWndOpen;
			}
		}

		public byte[] ReadDeviceBuffer_pi3(int DevId, ref int keymapstart, ref int layer2offset)
		{
			return FormMain.ReadDeviceBuffer_pi3(DevId, ref keymapstart, ref layer2offset);
		}

		public byte[] ReadDeviceBuffer_mw2(int DevId)
		{
			return FormMain.ReadDeviceBuffer_mw2(DevId);
		}

		public List<int> GetDeviceDescriptors(XKDevice xkd, List<String> DescNames)
		{
			return FormMain.GetDeviceDescriptor(RuntimeDevice(xkd), DescNames);
		}

		public int WriteDeviceDatas(XKDevice xkd, List<byte> Wdata)
		{
			return FormMain.WriteDeviceData(RuntimeDevice(xkd), Wdata);
		}

		public void PSetLED(XKDevice device, int CID, byte state)
		{
			FormMain.LorvarioSetLED(RuntimeDevice(device), CID, state);
		}

		public void PCleanupIcon()
		{
			FormMain.LorvarioCleanupIcon();
		}

		/// <summary>
		/// Writes the macros of the editor's copy of the device into the device's memory, in the
		/// memory layout of its type.
		/// </summary>
		public void WriteDeviceBuffer(XKDevice xkd, DeviceFirmware devFirmware)
		{
			if (xkd.Type == (int)DeviceType.MW2)
			{
				FormMain.WriteDeviceBuffer_mw2(xkd);
			}
			else
			{
				FormMain.WriteDeviceBuffer_pi3(xkd);
			}
		}

		public List<String[]> AdvEditorScrCompile(string devName, int PID, int UID, bool online, String ScrSource)
		{
			XKDevice xkd = MW.GetXKDevice(FormMain.XKdevices, PID, UID, online);
			return FormMain.BuildDeviceScript(ref xkd, ScrSource);
		}

		public void GetAppSettings(ref String fontFamily, ref String ErrorLog, ref Boolean HWModeEnabled, ref Boolean WizardsEnabled, ref Boolean AdvEditorEnabled)
		{
			fontFamily = FormMain.Ffont.FontFamily.Name;
			ErrorLog = FormMain.ErrLogType;
			HWModeEnabled = FormMain.HWModeEnabled;
			WizardsEnabled = FormMain.WizardsEnabled;
			AdvEditorEnabled = FormMain.AdvEditorEnabled;
		}

		public int GetDeviceDescriptor(XKDevice xkd, String DescName)
		{
			return FormMain.GetDeviceDescriptor(RuntimeDevice(xkd), DescName);
		}

		public void PattiConvertMW3Scripts(XKDevice xkd)
		{
			XKDevice device = RuntimeDevice(xkd);
			ScrConvert.ConvertMW30Script(ref device);
		}
		#endregion
	}

	/// <summary>
	/// Contract the editor hosts; the runtime calls it through FormMain.MW3gProxy. Names and
	/// operations are those of the editor's copy, so both ends agree on the wire.
	/// </summary>
	[ServiceContract()]
	public interface IMacroWorks3g
	{
		[OperationContract]
		Boolean isProgramming();

		[OperationContract]
		Boolean isGUIFocused();

		[OperationContract]
		void OpenProgInterface(XKButton xkbutton);

		[OperationContract]
		void UpdateAppList();

		[OperationContract]
		void DeviceListUpdate(List<DevItem> items);

		[OperationContract]
		void PCloseGUI();
	}

	/// <summary>
	/// Contract the runtime hosts for the editor (MW3rPipe); a copy of the editor's one.
	/// </summary>
	[ServiceContract()]
	public interface IMacroWorks3r
	{
		[OperationContract]
		void SetSelectedDevice(XKDevice xkd);

		[OperationContract]
		string[] GetSelectedDeviceInfo();

		[OperationContract]
		XKDevice GetXKDevice(int pid, int uid, int devid);

		[OperationContract]
		List<string> GetAllDeviceInfo();

		[OperationContract]
		SortedList<string, string> GetAllDeviceInfoForAdvEditor();

		/// <summary>
		/// Not an operation of the contract in the editor's copy either, so it cannot be called
		/// over the pipe.
		/// </summary>
		void updateProgramming(bool state);

		[OperationContract]
		XKDevice UpdateSelectedDevice(XKDevice xkd, Boolean scriptUpdated);

		[OperationContract]
		void UpdateButtonStates(XKDevice xkd, int cid1, int cid2, Boolean ProgWndOpen1, Boolean ProgWndOpen2);

		[OperationContract]
		void UpdateButtonState(XKDevice xkd, int cid, Boolean ProgWndOpen);

		[OperationContract]
		byte[] ReadDeviceBuffer_pi3(int DevId, ref int keymapstart, ref int layer2offset);

		[OperationContract]
		byte[] ReadDeviceBuffer_mw2(int DevId);

		[OperationContract]
		List<int> GetDeviceDescriptors(XKDevice xkd, List<String> DescNames);

		[OperationContract]
		int WriteDeviceDatas(XKDevice xkd, List<byte> Wdata);

		[OperationContract]
		void PSetLED(XKDevice device, int CID, byte state);

		[OperationContract]
		void PCleanupIcon();

		[OperationContract]
		void WriteDeviceBuffer(XKDevice xkd, DeviceFirmware devFirmware);

		[OperationContract]
		List<String[]> AdvEditorScrCompile(string devName, int PID, int UID, bool online, String ScrSource);

		[OperationContract]
		void GetAppSettings(ref String fontFamily, ref String ErrorLog, ref Boolean HWModeEnabled, ref Boolean WizardsEnabled, ref Boolean AdvEditorEnabled);

		[OperationContract]
		int GetDeviceDescriptor(XKDevice xkd, String DescName);

		[OperationContract]
		void PattiConvertMW3Scripts(XKDevice xkd);
	}
}
