namespace MWLib
{
    /// <summary>
    /// State of a key, of the program switch and of a joystick button. The runtime reads key
    /// changes as ON/OFF; the other names are the same two states as the callers spell them (a key
    /// starts up as xUP/released, the program switch is Pressed, a joystick button Closed).
    /// </summary>
    public enum ButtonState
    {
        OFF = 0,
        ON = 1,
        xUP = OFF,
        Released = OFF,
        Pressed = ON,
        released = OFF,
        pressed = ON,
        Open = OFF,
        Closed = ON
    }

    /// <summary>
    /// State of an LED, digital output or backlight. LEDON/LEDOFF and on/off/Off are the same
    /// states under the spellings of the two LED APIs of the runtime and of the editor.
    /// </summary>
    public enum LedState
    {
        Off = 0,
        On = 1,
        Init = 2,
        LEDFLASH = 3,
        LEDOFF = Off,
        LEDON = On,
        off = Off
    }

    /// <summary>
    /// Mode a device runs in, parsed from the Name of its Mode in the device definition.
    /// HW is the same mode as HardwareMode.
    /// </summary>
    public enum DeviceMode
    {
        Unknown = 0,
        OpenMode = 1,
        FreeMode = 2,
        HardwareMode = 3,
        FW = 4,
        Normal = 5,
        Plus = 6,
        HW = HardwareMode
    }

    /// <summary>
    /// Which half of a key's macro a step belongs to. ON (MW2 packer) and Inactive (editor's PI3
    /// packer) are the press half, Active the release half.
    /// </summary>
    public enum MacroState
    {
        Press = 0,
        Release = 1,
        ON = Press,
        Inactive = Press,
        Active = Release
    }

    /// <summary>
    /// USB interface of a device mode. The device definition gives endpoints by number (ID) and
    /// by name; a number parses to the interface of that number.
    /// </summary>
    public enum EndPoint
    {
        If0 = 0,
        If1 = 1,
        If2 = 2,
        If3 = 3,
        If4 = 4,
        If5 = 5
    }

    /// <summary>
    /// Device families, compared with Device.Type / XKDevice.Type.
    /// </summary>
    public enum DeviceType
    {
        Unrecognized = 0,
        MW2 = 1,
        PI3_uCot = 2,
        iNavigationKeypad = 3
    }

    /// <summary>
    /// Integer values of Device.Type.
    /// </summary>
    public static class DeviceTypes
    {
        public const int Unrecognized = 0;
        public const int Macroworks = 1;
        public const int Macroworks2 = 2;
    }

    /// <summary>
    /// Kind of list shown by the runtime's file chooser.
    /// </summary>
    public static class ScriptFileType
    {
        public const byte DEVICE = 1;
        public const byte TEMPLATE = 2;
    }

    /// <summary>
    /// Kinds of input report. The names are the report names of the device definition
    /// (Input/Reports/Report@Name).
    /// </summary>
    public enum InputReport
    {
        Unknown = 0,
        Switch,
        SwitchAndAnalog,
        GENERAL_DATA_UPDATE_1,
        Descriptor,
        DescriptorInfo,
        command
    }

    /// <summary>
    /// Output reports. ToString() of a value is the element name of that report under Output in
    /// the device definition. Where the runtime's device APIs pass one name and its report
    /// builder tests another for the same report, the two names are one value: SetUnitID is
    /// SetUID, OPENLED is SetLed, mouse is Absolute, keyboard is KeyAction. As ToString() of such
    /// a value may give either name, a device definition carries the report under both names.
    /// </summary>
    public enum OutputReport
    {
        Absolute,
        keyboard,
        command,
        SetLed,
        DEFAULT,
        LED_BITMAP_GREEN,
        LED_BITMAP_RED,
        LED_FLASH_FREQ,
        DIGIOUT_LEDS,
        SetDigital,
        Backlight,
        BACKLIGHT,
        BACKLIGHT_INT,
        LEDINTENSITY,
        INCREMENTALINTENSITY,
        TOGGLELEDINTENSITY,
        LEDBACKLIGHTROWS,
        NeighborLED,
        NeighborLED2,
        NeighborLightControl,
        BarLight,
        ActiveBarLight,
        EncoderLed,
        EncoderConfig,
        Keyswitch,
        DisplayEnable,
        ImageFragment,
        BLINKDISPLAY,
        CLEARLCD,
        SHOWPRESAVEDMESSAGE,
        DISABLEENABLEREADER,
        CONTROLBEEP,
        ConfigureDevice,
        SendDescriptor,
        Descriptor_Request,
        SetUID,
        SetUnitID = SetUID,
        OPENLED = SetLed,
        mouse = Absolute,
        KeyAction = keyboard
    }

    /// <summary>
    /// Editor mode: software macros, hardware-resident macros, or script-tagged variants.
    /// </summary>
    public enum GUIMode
    {
        ground_ctrl,
        Software,
        HWresident,
        SWTagged,
        HWTagged
    }

    /// <summary>
    /// Macro recording state of the editor.
    /// </summary>
    public enum RecordingMode
    {
        recording_na,
        recording
    }

    /// <summary>
    /// Result of writing hardware macros to a device.
    /// </summary>
    public enum DeviceWriteState
    {
        WriteOK,
        WriteErrorMemoryOverrun
    }
}
