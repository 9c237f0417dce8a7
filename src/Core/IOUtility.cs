using System;

namespace FMRadio.Core
{
    public static class IOUtility
    {
        // The user's application-data folder: everything the program keeps lives under its
        // FMRadio folder.
        public static string AppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
    }
}
