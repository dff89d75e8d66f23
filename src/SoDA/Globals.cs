/*
 * Builds full paths to the bundled youtube-dl, dwebp and ffmpeg executables in a Dependencies
 * folder under the application base directory, once each time an instance is created.
 */
using System;
using System.IO;

namespace SoDA
{
    internal class Globals
    {
        internal readonly string YOUTUBE_DL_EXE;
        internal readonly string DWEBP_EXE;
        internal readonly string FFMPEG_EXE;

        internal Globals()
        {
            YOUTUBE_DL_EXE = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dependencies\\youtube-dl.v2012.12.17.0.exe");
            DWEBP_EXE = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dependencies\\dwebp.v2022.09.11.exe");
            FFMPEG_EXE = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dependencies\\ffmpeg.exe");
        }
    }
}
