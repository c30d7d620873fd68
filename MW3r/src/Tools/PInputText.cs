using System.Text;
using System.Windows.Forms;

namespace MW3r.Tools
{
	/// <summary>
	/// Builds the text of key and mouse events, such as "Ctrl+Shift+A" or "Alt+Left"
	/// </summary>

	public class PInputText
	{
		#region Constructors

		private static PInputText m_Current = new PInputText();

		/// <summary>
		/// Only the single Current instance exists
		/// </summary>

		private PInputText()
		{
		}

		public static PInputText Current
		{
			get { return(m_Current); }
		}

		#endregion // Constructors

		#region Text

		/// <summary>
		/// A printable character of the event is shown as it is, any other key by its name.
		/// </summary>
		public string GetText(PIKeyEventArgs e, PInputTextTypes textType)
		{
			string key = (e.KeyChar > ' ' && !char.IsControl(e.KeyChar)) ? e.KeyChar.ToString() : e.KeyCode.ToString();
			return(GetModifiersText(e.KeyData) + key);
		}

		public string GetText(MouseButtons mouseButton, Keys modifierKeys, PInputTextTypes textType, PIMouseTextOptions options)
		{
			return(GetModifiersText(modifierKeys) + mouseButton.ToString());
		}

		private static string GetModifiersText(Keys keyData)
		{
			StringBuilder text = new StringBuilder();
			if (PIKeyboard.IsControl(keyData))
			{
				text.Append("Ctrl+");
			}
			if (PIKeyboard.IsShift(keyData))
			{
				text.Append("Shift+");
			}
			if (PIKeyboard.IsAlt(keyData))
			{
				text.Append("Alt+");
			}
			return(text.ToString());
		}

		#endregion // Text
	}
}
