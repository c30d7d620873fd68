/*
 * Plays Windows system sounds through user32 MessageBeep, mapping each PInputBeepTypes value to
 * the sound code it passes. The private constructor leaves only the static methods usable.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MW3r.Tools
{
	/// <summary>
	/// Static methods that play the system beep sounds
	/// </summary>

	public class PInputBeep
    {
        [DllImport("user32.dll")]
        static extern int MessageBeep(int n);

		#region Constructors

		/// <summary>
		/// Not allowed to create instance
		/// </summary>

		private PInputBeep()
		{
		}

		#endregion // Constructors		
		
		#region IInputBeep

		public static void Beep()
		{
            Beep(PInputBeepTypes.Default);
		}

		public static void Beep(PInputBeepTypes beepType)
		{
			// None plays nothing; a value with no case below keeps 0 and plays the same sound as
			// Default.
			if (beepType != PInputBeepTypes.None)
			{
				int beep = 0;
				switch(beepType)
				{
					case PInputBeepTypes.Asterisk: beep = 0x00000040; break;
					case PInputBeepTypes.Default: beep = 0x00000000; break;
					case PInputBeepTypes.CriticalStop: beep = 0x00000010; break;
					case PInputBeepTypes.Exclamation: beep = 0x00000030; break;
					case PInputBeepTypes.Question: beep = 0x00000020; break;
				}

                MessageBeep(beep);
			}
		}

		#endregion // IInputBeep
	}
}
