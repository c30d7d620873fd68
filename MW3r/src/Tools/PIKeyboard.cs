using System.Windows.Forms;

namespace MW3r.Tools
{
	/// <summary>
	/// Static methods that type keys and test modifier keys
	/// </summary>

	public class PIKeyboard
	{
		#region Constructors

		/// <summary>
		/// Not allowed to create instance
		/// </summary>

		private PIKeyboard()
		{
		}

		#endregion // Constructors

		#region Sending keys

		/// <summary>
		/// keyState 1 presses the key and 0 releases it. The input structure follows the pointer
		/// size of the process, so x64 needs no layout of its own.
		/// </summary>
		public static void SendKey(int scanCode, int keyState, bool x64)
		{
			PISendInput.SendScanCode(scanCode, keyState != 0);
		}

		/// <summary>
		/// keyState 1 presses the virtual key and 0 releases it.
		/// </summary>
		public static void SendVKey(int virtualKey, int keyState)
		{
			PISendInput.SendVirtualKey(virtualKey, keyState != 0);
		}

		/// <summary>
		/// The 64 bit form of SendVKey; the input structure already fits either process.
		/// </summary>
		public static void SendVKey64(int virtualKey, int keyState)
		{
			PISendInput.SendVirtualKey(virtualKey, keyState != 0);
		}

		#endregion // Sending keys

		#region Modifiers

		public static bool IsAlt(Keys keyData)
		{
			return((keyData & Keys.Alt) == Keys.Alt);
		}

		public static bool IsControl(Keys keyData)
		{
			return((keyData & Keys.Control) == Keys.Control);
		}

		public static bool IsShift(Keys keyData)
		{
			return((keyData & Keys.Shift) == Keys.Shift);
		}

		#endregion // Modifiers
	}
}
