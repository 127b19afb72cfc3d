/*
 * Plays WAVE files through the Windows winmm PlaySound function, wrapped by one public method that
 * starts playback and returns without waiting.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace BriraVo.UI
{
    public static class WavePlayer
    {
        /// <summary>
        /// SetLastError lets a failure code be read afterwards through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("winmm.DLL", SetLastError = true, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
        private static extern bool PlaySound(string szSound, IntPtr hMod, PlaySoundFlags flags);

        // For this, see https://msdn.microsoft.com/en-us/library/windows/desktop/dd743680(v=vs.85).aspx.
        [Flags]
        public enum PlaySoundFlags
        {
            SND_SYNC = 0x0000,
            SND_ASYNC = 0x0001,
            SND_NODEFAULT = 0x0002,
            SND_MEMORY = 0x0004,
            SND_LOOP = 0x0008,
            SND_NOSTOP = 0x0010,
            SND_PURGE = 0x0040,
            SND_NOWAIT = 0x00002000,
            SND_ALIAS = 0x00010000,
            SND_ALIAS_ID = 0x00110000,
            SND_FILENAME = 0x00020000,
            SND_RESOURCE = 0x00040004
        }

        /// <summary>
        /// Plays a WAVE file from the path criven asynchronously
        /// </summary>
        /// <param name="strFileName">The path of the WAVE file</param>
        public static void Play(string strFileName)
        {
            // SND_FILENAME treats the string as a file path and SND_ASYNC returns at once; the
            // zero module handle is unused for file paths.
            PlaySound(strFileName, new IntPtr(), PlaySoundFlags.SND_FILENAME | PlaySoundFlags.SND_ASYNC);
        }

    }
}
