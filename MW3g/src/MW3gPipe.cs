/*
 * Defines two WCF service contracts and implements one of them. MW3gPipe answers each call by
 * reading or acting on static members of FormMain, so a remote caller can query the focus and
 * programming flags, open the programming interface for a button, refresh the app and device
 * lists, or close the main form. IMacroWorks3r declares a second contract covering device reads
 * and writes, script compilation and settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.ServiceModel;
using System.Windows.Forms;
using MWLib;

namespace MW3g
{
	/// <summary>
	/// Lifts the serializer's item-count limit so large object graphs, such as device lists, can be
	/// sent without hitting the default quota.
	/// </summary>
	[ServiceBehavior(MaxItemsInObjectGraph = Int32.MaxValue)]
	public class MW3gPipe : IMacroWorks3g
	{
		#region Pipe methods
		public Boolean isGUIFocused()
		{
			return FormMain.GUIFocused;
		}

		public Boolean isProgramming()
		{
			return FormMain.programming;
		}

		public void OpenProgInterface(XKButton xkbutton)
		{
			// Only the button's CID is passed on; no other part of the received XKButton is used.
			FormMain.OpenProgInterface(xkbutton.CID);
		}

		public void UpdateAppList()
		{
			FormMain.UpdateAppCombobox();
		}

		public void DeviceListUpdate(List<DevItem> items)
		{
			FormMain.UpdateDevList(items);
		}

		public void PCloseGUI()
		{
			// Goes through the static FormMain.fm reference, so a call made while that field is
			// null throws NullReferenceException.
			FormMain.fm.Close();
		}
		#endregion
	}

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
		/// This method has no OperationContract attribute, so WCF does not expose it as an
		/// operation to clients of this contract.
		/// </summary>
		void updateProgramming(bool state);

		[OperationContract]
		XKDevice UpdateSelectedDevice(XKDevice xkd, Boolean scriptUpdated);

		[OperationContract]
		void UpdateButtonStates(XKDevice xkd, int cid1, int cid2, Boolean ProgWndOpen1, Boolean ProgWndOpen2);

		[OperationContract]
		void UpdateButtonState(XKDevice xkd, int cid, Boolean ProgWndOpen);

		/// <summary>
		/// WCF sends the values of the ref offsets back to the caller in the reply, together with
		/// the returned buffer.
		/// </summary>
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

		/// <summary>
		/// All five settings are ref parameters, so WCF returns their values to the caller in the
		/// reply.
		/// </summary>
		[OperationContract]
		void GetAppSettings(ref String fontFamily, ref String ErrorLog, ref Boolean HWModeEnabled, ref Boolean WizardsEnabled, ref Boolean AdvEditorEnabled);

		[OperationContract]
		int GetDeviceDescriptor(XKDevice xkd, String DescName);

		[OperationContract]
		void PattiConvertMW3Scripts(XKDevice xkd);

	}
}
