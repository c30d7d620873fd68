using System.Windows.Forms;

namespace MW3r.Tools
{
    /// <summary>
    /// A value type, so copies share the same m_Presses array; the default value has a null array,
    /// which Press and Key handle.
    /// </summary>
    public struct PIKeySeq
    {
        #region "Private Member Variables"
        /// <summary>
        /// The key presses of the sequence
        /// </summary>
        private PIKeyPress[] m_Presses;
        #endregion

		#region "PIKeySeq"
		/// <summary>
		/// Constructs a new key seq from a single key. 
		/// <br />
		/// This key is not extended
		/// </summary>
		/// <param name="k">Key to construct from</param>
		public PIKeySeq(Keys k)
        {
            // A fresh PIKeyPress element keeps its default fields, so only Key is set here.
            m_Presses = new PIKeyPress[1];
            // By default this key is not extended
            m_Presses[0].Key = k;
        }
		#endregion
		#region "PIKeySeq"
		/// <Summary>
		/// Create a new KeySeq from a key press object
		/// </Summary>
		/// <param name="keyPress"></param>
		public PIKeySeq(PIKeyPress keyPress)
        {
            m_Presses = new PIKeyPress[1];
            m_Presses[0] = keyPress;
        }
		#endregion

		#region "PIKeySeq"
		/// <Summary>
		/// Create a new KeySeq from an array of key press objects
		/// </Summary>
		/// <param name="keyPresses"></param>
		public PIKeySeq(PIKeyPress[] keyPresses)
        {
            // The array is stored as given, not copied, and may be null or empty.
            m_Presses = keyPresses;
        }
		#endregion

		#region "Key"
		/// <summary>
		/// Sets the sequence to a single key. 
		/// <br />
		/// This key is not extended
		/// </summary>
		public Keys Key
	{
		set
		{
				// A sequence of any length other than one is replaced, so setting Key drops every
				// other press.
				if(m_Presses == null || m_Presses.Length != 1)
					m_Presses = new PIKeyPress[1];
				m_Presses[0].Key = value;
		}
    }
		#endregion

		#region "PIKeyPress"
		/// <summary>
		/// Gets and sets the first PIKeyPress of the sequence
		/// </summary>
		public PIKeyPress Press
	{
			get
			{
				// A null or empty sequence yields a default PIKeyPress instead of throwing.
				if(m_Presses != null && m_Presses.Length != 0)
					return m_Presses[0];
				else
					return new PIKeyPress();
		}
			set
			{
				// As with Key, setting Press collapses the sequence to this single press.
				if(m_Presses == null || m_Presses.Length != 1)
					m_Presses = new PIKeyPress[1];
                m_Presses[0] = value;
		}
    }
		#endregion

		#region "Presses"
		/// <Summary>
		/// Gets and sets the PIKeyPress array 
		/// </Summary>
		public PIKeyPress[] Presses
	{
			get
			{
				return m_Presses;
		}
        set
        {
            m_Presses = value;
        }
    }
		#endregion
    }
}
