/*
 * Keeps the activation token in a license.dat file inside a per-user folder under the roaming
 * application-data directory. The file's presence alone is what marks the program as activated.
 */
using System;

namespace ValbeRio.Activation {
    public static class LicenseStorage {
        private static readonly string folder =
           System.IO.Path.Combine(
               Environment.GetFolderPath(
                   Environment.SpecialFolder.ApplicationData),
               "ZallaNix");
        private static readonly string file =
           System.IO.Path.Combine(
               folder,
               "license.dat");
        public static void SaveToken(
            string token)
        {
            // Creates the folder on first save. WriteAllText replaces any earlier token.
            System.IO.Directory.CreateDirectory(folder);
            System.IO.File.WriteAllText( file, token);
        }

        public static string GetToken() {
            // Returns null when no token has been saved yet.
            if (!System.IO.File.Exists( file))
                return null;
            return System.IO.File.ReadAllText(file);
        }

        public static bool LicenseExists() {
            return System.IO.File.Exists( file);
        }
    }
}
