using System;

namespace MW3r.Tools
{
	/// <summary>
	/// Which of the left and right modifier keys are down
	/// </summary>
	[Flags()]
	public enum PIKeyModifiers
	{
		None			= 0,
		LeftControl		= 0x01,
		RightControl	= 0x02,
		LeftShift		= 0x04,
		RightShift		= 0x08,
		LeftAlt			= 0x10,
		RightAlt		= 0x20,
		LeftWin			= 0x40,
		RightWin		= 0x80,
	}

	/// <summary>
	/// The values are the event-type bits of PIKeyEventArgs.
	/// </summary>
	public enum PIKeyEventTypes
	{
		Down	= 1,
		Press	= 2,
		Up		= 4,
	}

	/// <summary>
	/// Form of the text PInputText gives
	/// </summary>
	public enum PInputTextTypes
	{
		Plain,
	}

	/// <summary>
	/// What the text of a mouse event holds: the modifier keys, then the button
	/// </summary>
	public enum PIMouseTextOptions
	{
		ModifiersButton,
	}

	/// <summary>
	/// The system sounds PInputBeep plays
	/// </summary>
	public enum PInputBeepTypes
	{
		None,
		Default,
		Asterisk,
		CriticalStop,
		Exclamation,
		Question,
	}
}
