/*
 * The license counts as activated only while a stored token file exists. Activating sends the key
 * to the license service and saves any non-empty reply as the token.
 */
using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace ValbeRio.Activation {
    public static class LicenseManager {
        public static bool IsActivated() {
            return LicenseStorage.LicenseExists();
        }

        public static async Task<bool> Activate(string licenseKey) {
            string token =
                await LicenseService.Activate(licenseKey);
            if (string.IsNullOrEmpty(token))
                return false;
            LicenseStorage.SaveToken(token);
            return true;
        }
    }
}
