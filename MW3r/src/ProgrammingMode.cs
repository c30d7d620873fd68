namespace MW3r
{
    /// <summary>
    /// How the editor is programming the selected device (FormMain.progMode). In
    /// HardwareModeProgrammable every key counts as restricted.
    /// </summary>
    public enum ProgrammingMode
    {
        None,
        HardwareModeProgrammable
    }
}
