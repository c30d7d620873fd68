/*
 * Plays sound files by path through the winmm sndPlaySoundA call. The public PlaySound passes its
 * file to the six-argument overload with synchronous playback and errors ignored. That overload
 * checks the file, builds the flag word from its booleans and calls the API. StopPlay calls the
 * API with no sound name and the purge flag.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace MW3r.Tools
{
    public class PInputSound
    {
        /// <summary>
        /// The flags used below are distinct single bits, so adding them in PlaySound gives the
        /// same value as OR-ing them.
        /// </summary>
        private const int SND_ASYNC = 1;
        private const int SND_NODEFAULT = 2;
        private const int SND_MEMORY = 4;
        private const int SND_LOOP = 8;
        private const int SND_NOSTOP = 16;
        private const int SND_PURGE = 64;
        private const int SND_RESOURCE = 262148;

        // PlaySoundA API
        [DllImport("winmm.dll", EntryPoint = "sndPlaySoundA")]
        private static extern int sndPlaySoundA(string lpszSoundName, int uFlags);

        // PlaySound API
        [DllImport("winmm.dll", EntryPoint = "PlaySound")]
        private static extern int PlaySound(byte[] pszSound, short hMod, long fdwSound);

        private PInputSound()
        {
        }

        #region "PlaySound"
        public static int PlaySound(string sound_file)
        {
            return PlaySound(sound_file, true, true, false, false, false);
        }
        #endregion

        #region "PlaySound"
        private static int PlaySound(string sound_file, bool is_synchronous, bool ignore_errors)
        {
            return PlaySound(sound_file, is_synchronous, ignore_errors, false, false, false);
        }
        #endregion

        #region "PlaySound"
        private static int PlaySound(string sound_file, bool is_synchronous, bool ignore_errors, bool no_default, bool loop_sound, bool no_stop)
        {
            // A missing file throws only when errors are not ignored; otherwise the name still
            // goes to the API.
            if (!File.Exists(sound_file) && !ignore_errors)
            {
                throw new FileNotFoundException("Sound file does not exist:\n" + sound_file);
            }

            // Example: asynchronous and looping gives 1 + 8 = 9, while the public overload,
            // synchronous with no other option, passes 0.
            int flags = 0;

            if (!is_synchronous)
            {
                flags += SND_ASYNC;
            }
            if (no_default)
            {
                flags += SND_NODEFAULT;
            }
            if (loop_sound)
            {
                flags += SND_LOOP;
            }
            if (no_stop)
            {
                flags += SND_NOSTOP;
            }

            try
            {
                return sndPlaySoundA(sound_file, flags);
            }
            catch (Exception ex)
            {
                // With ignore_errors set, any exception from the native call is swallowed and 0 is
                // returned.
                if (!ignore_errors)
                {
                    throw ex;
                }
                return 0;
            }
        }
        #endregion

        #region "StopPlay"
        public static void StopPlay()
        {
            sndPlaySoundA(null, SND_PURGE);
        }
        #endregion
    }
}
