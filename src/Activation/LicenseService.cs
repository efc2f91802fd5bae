/*
 * Posts the license key and this machine's fingerprint as a JSON object with license and
 * fingerprint fields to a fixed activation endpoint. The raw response body is returned and is used
 * as the stored token.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace ValbeRio.Activation {
    public static class LicenseService {
        private static string API_URL =
           "https://activation.example/api/ZallaNix/activate.php";

        public static async Task<string> Activate(
            string licenseKey)
        {
            try {
                var fingerprint =
                MachineFingerprint.GetFingerprint();
                var requestData = new
                {
                    license = licenseKey,
                    fingerprint = fingerprint
                };
                var json = JsonConvert.SerializeObject(
                    requestData);
                var content = new StringContent(
                    json,
                    Encoding.UTF8,
                    "application/json");
                using (var client =
                    new HttpClient())
                {
                    var response = await client.PostAsync(API_URL, content);
                    // A non-success status returns null, which LicenseManager treats as a failed
                    // activation.
                    if (!response.IsSuccessStatusCode)
                        return null;
                    var responseBody = await response.Content.ReadAsStringAsync();
                    // The body is not inspected here, so an empty success reply also ends up as a
                    // failure upstream.
                    return responseBody;
                }
            } catch (Exception ex) {
               // Network, request or serialization errors are shown to the user and reported as
               // null instead of being rethrown.
               MessageBox.Show(ex.Message);
                return null;
            }
        }
    }
}
