/*
 * Builds a machine identifier by joining the machine name, processor count and OS version string,
 * hashing the UTF-8 bytes with SHA-256 and returning the result as 44 Base64 characters. Any
 * change to those three values changes the fingerprint.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace ValbeRio.Activation {
    public static class MachineFingerprint {
        public static string GetFingerprint() {
            var source =
                Environment.MachineName +
                Environment.ProcessorCount.ToString() +
                Environment.OSVersion.VersionString;
            using (var sha =
                SHA256.Create())
            {
                var hash = sha.ComputeHash(
                    Encoding.UTF8.GetBytes(source));
                return Convert.ToBase64String(hash);
            }
        }
    }
}
