using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;

namespace MW3r.Tools
{
    #region "PIMouse"
    /// <summary>
    /// Provides information about and control over the mouse.
    /// </summary>
    public class PIMouse
    {
        #region "API Declarations"
        private const int VK_LBUTTON = 0x01;
        private const int VK_RBUTTON = 0x02;
        private const int VK_MBUTTON = 0x04;
        private const int VK_XBUTTON1 = 0x05;
        private const int VK_XBUTTON2 = 0x06;

        /// <summary>
        /// The result is a short; its sign bit reports the button as currently down.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern short GetAsyncKeyState(int keyCode);
        #endregion

        #region "Constructors"
        /// <summary>
        /// Creates instance of PIMouse class
        /// </summary>
        private PIMouse() { }
        #endregion

        #region "Buttons"
        /// <summary>
        /// Retrieves which mouse button is pressed.
        /// </summary> 
        /// <returns>Which mouse button is pressed</returns>
        public static MouseButtons Buttons
        {
            get
            {
                // Each button is queried separately, so the combined flags may mix states from
                // slightly different moments.
                MouseButtons retval = MouseButtons.None;
                if (Left) retval |= MouseButtons.Left;
                if (Middle) retval |= MouseButtons.Middle;
                if (Right) retval |= MouseButtons.Right;
                if (XButton1) retval |= MouseButtons.XButton1;
                if (XButton2) retval |= MouseButtons.XButton2;
                return retval;
            }
        }
        #endregion

        #region "Left"
        /// <summary>
        /// Determines if the left mouse button is currently down. 
        /// </summary>
        /// <returns>Returns true if the left mouse button is down.</returns>
        public static bool Left
        {
            get
            {
                // The short widens to int with sign extension, so a set top bit fills the high
                // word and makes it nonzero; that is what signals a pressed button here.
                return HighWord(GetAsyncKeyState(VK_LBUTTON)) != 0;
            }
        }
        #endregion

        #region "Middle"
        /// <summary>
        /// Determines if the middle mouse button is currently down. 
        /// </summary>
        /// <returns>Returns true if the middle mouse button is down.</returns>
        public static bool Middle
        {
            get
            {
                return HighWord(GetAsyncKeyState(VK_MBUTTON)) != 0;
            }
        }
        #endregion

        #region "NoButtons"
        /// <summary>
        /// Determines if no any mouse buttons is currently down. 
        /// </summary>
        /// <returns>Returns true if no any mouse buttons is down.</returns>
        public static bool NoButtons
        {
            get
            {
                return Buttons == MouseButtons.None;
            }
        }
        #endregion

        #region "NumButtons"
        /// <summary>
        /// Retrieves the number of buttons on the mouse used by the OS.
        /// </summary>
        /// <returns>the number of buttons on the mouse used by the OS.</returns>
        public static int NumButtons
        {
            get
            {
                return SystemInformation.MouseButtons;
            }
        }
        #endregion

        #region "Right"
        /// <summary>
        /// Determines if the right mouse button is currently down.
        /// </summary> 
        /// <returns>Returns true if the right mouse button is down.</returns>
        public static bool Right
        {
            get  
            {
                return HighWord(GetAsyncKeyState(VK_RBUTTON)) != 0;
            }
        }
        #endregion

        #region "ButtonsSwapped"
        /// <summary>
        /// Indicates if the functions of the left and right mouse buttons have been swapped.
        /// </summary> 
        /// <returns>Returns true if the functions of the left and right mouse buttons are swapped.</returns>
        public static bool ButtonsSwapped
        {
            get
            {
                return SystemInformation.MouseButtonsSwapped;
            }
        }
        #endregion

        #region "XButton1"
        /// <summary>
        /// Determines if the XButton1 mouse button is currently down.
        /// </summary> 
        /// <returns>Returns true if the XButton1 mouse button is down.</returns>
        public static bool XButton1
        {
            get
            {
                return HighWord(GetAsyncKeyState(VK_XBUTTON1)) != 0;
            }
        }
        #endregion

        #region "XButton2"
        /// <summary>
        /// Determines if the XButton2 mouse button is currently down.
        /// </summary> 
        /// <returns>Returns true if the XButton2 mouse button is down.</returns>
        public static bool XButton2
        {
            get
            {
                return HighWord(GetAsyncKeyState(VK_XBUTTON2)) != 0;
            }
        }
        #endregion

        #region "DoubleClickSize"
        /// <summary>
        /// Retrieves the size, in pixels, of the rectangle within which two successive mouse clicks must fall to generate a double-click.
        /// </summary> 
        /// <returns>the size, in pixels, of the rectangle within which two successive mouse clicks must fall to generate a double-click.</returns>
        public static Size DoubleClickSize
        {
            get
            {
                return SystemInformation.DoubleClickSize;
            }
        }
        #endregion

        #region "DoubleClickTimeMS"
        /// <summary>
        /// Retrieves the maximum time in milliseconds that can occur between the first and second clicks of a double-click. 
        /// </summary> 
        /// <returns>the maximum time in milliseconds that can occur between the first and second clicks of a double-click.</returns>
        public static int DoubleClickTimeMS
        {
            get
            {
                return SystemInformation.DoubleClickTime;
            }
        }
        #endregion

        #region "EnabledEvents"
        /// <summary>
        /// Only stored here; the flag has no effect within this class.
        /// </summary>
        private static bool s_EnabledEvents = true;
        /// <summary>
        /// Enables or Disables the pass through of mouse events
        /// </summary>
        /// <value>True/False whether mouse events are allowed to pass through.</value>
        public static bool EnabledEvents
        {
            get
            {
                return s_EnabledEvents;
            }
            set
            {
                s_EnabledEvents = value;
            }
        }
        #endregion

        #region "GetButtonsAfter"
        /// <summary>
        /// Assumes that buttonsDown and buttonPressed is presented and retrieves a new mouse button, what will remain in the list of pressed mouse buttons after releasing or pressing a new button.
        /// </summary>
        /// <param name="buttonPressed">A mouse button, what must be released or pressed.</param>
        /// <param name="buttonsDown">List of currently pressed mouse buttons.</param>
        /// <param name="up">Determined whether the button must be released (True) or pressed (False).</param>
        /// <returns>Returns the list of pressed mouse buttons after releasing or pressing a new button</returns> 
        public static MouseButtons GetButtonsAfter(MouseButtons buttonPressed, MouseButtons buttonsDown, bool up)
        {
            // A button value that is not exactly one of the five single buttons returns
            // buttonsDown unchanged.
            if (buttonPressed == MouseButtons.Left)
            {
                if (up)
                    buttonsDown &= ~MouseButtons.Left;
                else
                    buttonsDown |= MouseButtons.Left;
            }
            else if (buttonPressed == MouseButtons.Right)
            {
                if (up)
                    buttonsDown &= ~MouseButtons.Right;
                else
                    buttonsDown |= MouseButtons.Right;
            }
            else if (buttonPressed == MouseButtons.Middle)
            {
                if (up)
                    buttonsDown &= ~MouseButtons.Middle;
                else
                    buttonsDown |= MouseButtons.Middle;
            }
            else if (buttonPressed == MouseButtons.XButton1)
            {
                if (up)
                    buttonsDown &= ~MouseButtons.XButton1;
                else
                    buttonsDown |= MouseButtons.XButton1;
            }
            else if (buttonPressed == MouseButtons.XButton2)
            {
                if (up)
                    buttonsDown &= ~MouseButtons.XButton2;
                else
                    buttonsDown |= MouseButtons.XButton2;
            }
            // Releasing a button not in buttonsDown, or pressing one already in it, leaves the
            // value as it was.
            return buttonsDown;
        }
        #endregion

        #region "IsLeft"
        /// <summary>
        /// Retrieves if the Left mouse button is pressed.
        /// </summary>
        /// <param name="mouseButtons">A value that represents the mouse buttons as flags.</param>
        /// <returns>True - the Left mouse button is pressed.</returns> 
        public static bool IsLeft(MouseButtons mouseButtons)
        {
            return (mouseButtons & MouseButtons.Left) != 0;
        }
        #endregion

        #region "IsMiddle"
        /// <summary>
        /// Retrieves if the Middle mouse button is pressed.
        /// </summary>
        /// <param name="mouseButtons">A value that represents the mouse buttons as flags.</param>
        /// <returns>True - the Middle mouse button is pressed.</returns> 
        public static bool IsMiddle(MouseButtons mouseButtons)
        {
            return (mouseButtons & MouseButtons.Middle) != 0;
        }
        #endregion

        #region "IsMousePresent"
        /// <summary>
        /// Indicates if a mouse is installed.
        /// </summary>
        /// <returns>True - a mouse is installed.</returns> 
        public static bool IsMousePresent
        {
            get
            {
                return SystemInformation.MousePresent;
            }
        }
        #endregion

        #region "IsNoButtons"
        /// <summary>
        /// Retrieves if none of the mouse buttons are pressed.
        /// </summary>
        /// <param name="mouseButtons">A value that represents the mouse buttons as flags.</param>
        /// <returns>True - None of the mouse buttons are pressed.</returns>
        public static bool IsNoButtons(MouseButtons mouseButtons)
        {
            return mouseButtons == MouseButtons.None;
        }
        #endregion

        #region "IsRight"
        /// <summary>
        /// Retrieves if the Right mouse button is pressed.
        /// </summary>
        /// <param name="mouseButtons">A value that represents the mouse buttons as flags.</param>
        /// <returns>True - the Right mouse button is pressed.</returns>
        public static bool IsRight(MouseButtons mouseButtons)
        {
            return (mouseButtons & MouseButtons.Right) != 0;
        }
        #endregion

        #region "IsWheelPresent"
        /// <summary>
        /// Indicates if a mouse with a mouse wheel is installed.
        /// </summary> 
        /// <returns>True - a mouse with a mouse wheel is installed.</returns>
        public static bool IsWheelPresent
        {
            get
            {
                return SystemInformation.MouseWheelPresent;
            }
        }
        #endregion

        #region "IsWheelSupported"
        /// <summary>
        /// Indicates if the operating system supports native wheel.
        /// </summary> 
        /// <returns>True - the operating system native supports wheel.</returns>
        public static bool IsWheelSupported
        {
            get
            {
                return SystemInformation.NativeMouseWheelSupport;
            }
        }
        #endregion

        #region "IsXButton1"
        /// <summary>
        /// Retrieves if the XButton1 mouse button is pressed.
        /// </summary>
        /// <param name="mouseButtons">A value that represents the mouse buttons as flags.</param>
        /// <returns>True - the XButton1 mouse button is pressed.</returns>
        public static bool IsXButton1(MouseButtons mouseButtons)
        {
            return (mouseButtons & MouseButtons.XButton1) != 0;
        }
        #endregion

        #region "IsXButton2"
        /// <summary>
        /// Retrieves if the XButton2 mouse button is pressed.
        /// </summary>
        /// <param name="mouseButtons">A value that represents the mouse buttons as flags.</param>
        /// <returns>True - the XButton2 mouse button is pressed.</returns>
        public static bool IsXButton2(MouseButtons mouseButtons)
        {
            return (mouseButtons & MouseButtons.XButton2) != 0;
        }
        #endregion

        #region "Position"
        /// <summary>
        /// Gets or Sets the cursor's position. 
        /// </summary>
        /// <value>Point value in Screen cordinates.</value> 
        public static Point Position
        {
            get
            {
                return Cursor.Position;
            }
            set
            {
                Cursor.Position = value; 
            }
        }
        #endregion

        #region "GetMouseText"
        /// <summary>
        /// Retrieves a string representation to a mouse button.
        /// </summary>
        /// <param name="mouseButton">A mouse button to convert</param>
        /// <returns>The localized representation to the key.</returns>
        public static string GetMouseText(MouseButtons mouseButton)
        {
            // Uses plain text with the ModifiersButton option and no modifier keys.
            return PInputText.Current.GetText(mouseButton, Keys.None, PInputTextTypes.Plain, PIMouseTextOptions.ModifiersButton);
        }
        #endregion

        #region "GetMouseText"
        /// <summary>
        /// Retrieves the a string representation to a combination of the mouse buttons and the given modifier keys, Ctrl, Shift, Alt keys.
        /// </summary>
        /// <param name="mouseButton">A mouse button to convert</param>
        /// <param name="modifierKeys">The modifier keys to include</param>
        /// <returns>The localized representation to the mouse button and modifier keys.</returns> 
        public static string GetMouseText(MouseButtons mouseButton, Keys modifierKeys)
        {
            return PInputText.Current.GetText(mouseButton, modifierKeys, PInputTextTypes.Plain, PIMouseTextOptions.ModifiersButton);
        }
        #endregion

        #region "GetMouseText"
        /// <summary>
        /// Retrieves the a string representation to a mouse button.
        /// </summary>
        /// <param name="mouseButton"></param>
        /// <param name="modifierKeys"></param>
        /// <param name="textType"></param>
        /// <param name="options"></param>
        /// <returns>The localized representation to the key.</returns>   
        public static string GetMouseText(MouseButtons mouseButton, Keys modifierKeys, PInputTextTypes textType, PIMouseTextOptions options)
        {
            return PInputText.Current.GetText(mouseButton, modifierKeys, textType, options);
        }
        #endregion

        #region "HighWord"
        private static int HighWord(int n)
        {
            // For a negative input the arithmetic shift copies the sign bit, and the mask then
            // keeps 16 set bits, e.g. -32768 gives 0xFFFF.
            return (n >> 16) & 0xffff;
        }
        #endregion

        #region "WheelScrollLines"
        /// <summary>
        /// Retrieves the number of lines to scroll when the mouse wheel is rotated.
        /// </summary> 
        /// <returns>the number of lines to scroll when the mouse wheel is rotated.</returns>
        public static int WheelScrollLines
        {
            get
            {
                return SystemInformation.MouseWheelScrollLines;
            }
        }
        #endregion
    }
    #endregion
}
