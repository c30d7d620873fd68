using System.Windows.Forms;

namespace MW3r.Tools
{
    /// <summary>
    /// One key press of a PIKeySeq: the key and whether it is an extended (E0) key.
    /// </summary>
    public struct PIKeyPress
    {
        public Keys Key;
        public bool Extended;
    }
}
