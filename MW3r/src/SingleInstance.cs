using System;
using System.IO;
using System.Reflection;

namespace MW3r
{
    /// <summary>
    /// Keeps a second copy of the program from running. The first copy holds a lock on a file in
    /// the temp folder until Stop; the lock belongs to the process, so it also goes away when the
    /// process ends without calling Stop.
    /// </summary>
    static class SingleInstance
    {
        private static FileStream lockFile;

        /// <summary>
        /// Returns false when another running copy already holds the lock.
        /// </summary>
        public static bool Start()
        {
            string path = Path.Combine(Path.GetTempPath(), Assembly.GetExecutingAssembly().GetName().Name + ".lock");
            lockFile = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                lockFile.Lock(0, 1);
            }
            catch (IOException)
            {
                lockFile.Close();
                lockFile = null;
                return false;
            }
            return true;
        }

        public static void Stop()
        {
            if (lockFile != null)
            {
                lockFile.Unlock(0, 1);
                lockFile.Close();
                lockFile = null;
            }
        }
    }
}
