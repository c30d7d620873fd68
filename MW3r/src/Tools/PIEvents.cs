/*
 * Carries one keyboard event (down, press or up) with its key data, extended modifiers, character
 * and an extended byte, in a form that consumers can mark as handled. PIEventArgs only fixes the
 * Handled contract. PIKeyEventArgs packs the event type and the handled bit into one short flag
 * field, and Reset refills every field so one instance can be reused. The event's text comes from
 * PInputText.Current.
 */
using System;
using System.Windows.Forms;

namespace MW3r.Tools
{
	/// <summary>
	/// An event class suitable for situations where a single property state change notification is required for an event.
	/// </summary>

	public abstract class PIEventArgs : EventArgs
	{
		public PIEventArgs()
			: base()
		{
		}

		public abstract bool Handled
		{
			get;
			set;
		}
	}

	/// <summary>
	/// An event class for the KeyDown and KeyUp events.
	/// </summary>

	public class PIKeyEventArgs : PIEventArgs
	{
		#region Constructors

		public PIKeyEventArgs()
			: base()
		{
		}

		public PIKeyEventArgs(Keys keyData, PIKeyModifiers mods, char keyChar, PIKeyEventTypes type, byte extended)
			: base()
		{
			Reset(keyData, mods, keyChar, type, extended);
		}

		#endregion // Constructors

		#region Cloning

		public PIKeyEventArgs Clone()
		{
			// All fields are value types, so the copy shares no state with the original.
			return((PIKeyEventArgs)this.MemberwiseClone());
		}

		#endregion // Cloning

		#region Flags

		/// <summary>
		/// The low four bits (mask EventTypes = 15) hold the PIKeyEventTypes value, and bit 0x10
		/// holds Handled.
		/// </summary>
		[Flags()]
		private enum Flags : short
		{
			None			= 0,
			EventTypeDown	= 1,
			EventTypePress	= 2,
			EventTypeUp		= 4,
			EventTypes		= 15,
			Handled			= 0x0010,
		}

		#endregion // Flags

		#region Properties

		public bool KeyDown
		{
			get	{ return(EventType == PIKeyEventTypes.Down); }
		}

		public bool KeyPress
		{
			get	{ return(EventType == PIKeyEventTypes.Press); }
		}

		public PIKeyEventTypes EventType
		{
			// Masks off the handled bit, so marking an event handled never changes its type.
			get	{ return((PIKeyEventTypes)(m_Flags & Flags.EventTypes)); }
		}

		public bool KeyUp
		{
			get	{ return(EventType == PIKeyEventTypes.Up); }
		}

		public override bool Handled
		{
			get { return((m_Flags & PIKeyEventArgs.Flags.Handled) != PIKeyEventArgs.Flags.None); }
			set
			{
				if (value == true)
				{
					m_Flags |= PIKeyEventArgs.Flags.Handled;
				}
				else
				{
					m_Flags &= ~PIKeyEventArgs.Flags.Handled;
				}
			}
		}

		#endregion // Properties

		#region WinForms.KeyEventArgs

		private Flags m_Flags = 0;
		private byte m_Extended;
		private char m_KeyChar;
		private Keys m_KeyData;
		private PIKeyModifiers m_ModifiersEx;

		public byte Extended { get { return(m_Extended); } }
		public char KeyChar { get { return(m_KeyChar); } }
		/// <summary>
		/// KeyData mixes key and modifier bits: for Keys.Control | Keys.A, KeyCode is A, Modifiers
		/// is Control and KeyValue is 65.
		/// </summary>
		public Keys KeyCode { get { return(m_KeyData & Keys.KeyCode); } }
		public Keys KeyData { get { return(m_KeyData); } }
		public int KeyValue { get { return((int)(m_KeyData & Keys.KeyCode)); } }

        public bool Alt { get { return(PIKeyboard.IsAlt(m_KeyData)); } }
        public bool Control { get { return(PIKeyboard.IsControl(m_KeyData)); } }
 		public Keys Modifiers { get { return(m_KeyData & Keys.Modifiers); } }

		/// <summary>
		/// Kept apart from the modifier bits inside KeyData, and stored unchanged by Reset.
		/// </summary>
		public PIKeyModifiers ModifiersEx { get { return(m_ModifiersEx); } }
        
        public bool Shift { get { return(PIKeyboard.IsShift(m_KeyData)); } }	
 
		#endregion // WinForms.KeyEventArgs

		#region IWinForms.KeyEventArgs

		public void Reset(Keys keyData, PIKeyModifiers mods, char keyChar, PIKeyEventTypes type, byte extended)
		{
			m_KeyData = keyData;
			m_ModifiersEx = mods;
			m_KeyChar = keyChar;
			// Casting the type straight into the flags clears every other bit first; Handled is
			// then cleared explicitly, which also drops bit 0x10 if the type value carried it.
			m_Flags = (PIKeyEventArgs.Flags)type;
			Handled = false;
			m_Extended = extended;
		}

		#endregion // IWinForms.KeyEventArgs

		#region PIEvent.IPITextEvent

		public override string ToString()
		{
			return(KeyText);
        }

		/// <summary>
		/// The text format of this keyboard event.
		/// </summary>
 
		public string KeyText
		{
			get	{ return(PInputText.Current.GetText(this, PInputTextTypes.Plain)); }
		}

		/// <summary>
		/// Gets a string that represents what characters should be used to spell out what this event represents
		/// </summary>

		public string GetText(PInputTextTypes textType)
		{
			return(PInputText.Current.GetText(this, textType));
		}

		#endregion // PIEvent.IInputText
}
}
