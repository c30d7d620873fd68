using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MW3r.Tools
{
    #region "PIKeyboardState"
    /// <summary>
    /// Provides information about the state of keyboard.
    /// </summary>
public class PIKeyboardState
{
    #region "Private Member Variables"
    /// <summary>
    /// The 256-byte keyboard state buffer.
    /// </summary>
    private byte[] m_KeyboardState;
    #endregion

    #region "API Declarations"
    /// <summary>
    /// Copies the status of the 256 virtual keys to the specified buffer.
    /// </summary>
    /// <param name="pbKeyState">pointer to the 256-byte array that contains keyboard key states</param>
    /// <returns>Value of API call</returns>
    [DllImport("user32", EntryPoint="GetKeyboardState")]
    private static extern int GetKeyboardState(byte[] pbKeyState);
    #endregion

#region "Constructors"
    /// <summary>
    /// Constructs a new keyboard state object.
    /// </summary>
    public PIKeyboardState()
    {
        // The buffer is always 256 bytes, one per virtual-key code, so any index masked below
        // fits.
        m_KeyboardState = new byte[256];
        
        // Update the state of the keyboard
        GetKeyboardState(m_KeyboardState);
    }
#endregion

#region "IsKeyDown"
    /// <summary>
    /// Determines if the given key is down.
    /// </summary>
    /// <param name="key">Key to find out about</param>
    /// <returns>Determines if the given key is down.</returns>
    public bool IsKeyDown(Keys key)
    {
        // The mask keeps only the key-code bits and drops modifier flags such as Keys.Shift; the
        // high bit 0x80 of a state byte marks the key as down.
        return (m_KeyboardState[(int)key & 0xffff] & 0x80) != 0;
    }
#endregion

#region "IsKeyUp"
    /// <summary>
    /// Determines if the given key is up.
    /// </summary>
    /// <param name="key">Key to find out about</param>
    /// <returns>true if the given key is not down.</returns>
    public bool IsKeyUp(Keys key)
    {
        // Mirror of IsKeyDown: same masking, and a clear 0x80 bit means the key is up.
        return (m_KeyboardState[(int)key & 0xffff] & 0x80) == 0;
    }
#endregion

#region "State"
    /// <summary>
    /// Retrieves the underlying byte structure of the keyboard state data
    /// </summary>
public byte[] State
{
    // Returns the live buffer, not a copy, so changes by the caller alter what IsKeyDown and
    // IsKeyUp report.
    get
    {
        return m_KeyboardState;
    }
    }
    #endregion
}
#endregion
}
