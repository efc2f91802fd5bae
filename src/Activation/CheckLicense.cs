/*
 * Startup license gate. When no stored license exists, it clears isActivated, shows the activation
 * dialog modally and returns false, even if activation succeeds inside the dialog.
 */
using System.Text.Json.Nodes;
using System.Windows;

namespace ValbeRio.Activation
{
    public static class CheckLicense
    {
        public static bool isActivated = true;
        public static bool Main() {
            if (!LicenseManager.IsActivated()) {
                isActivated = false;
                ActivationWindow window = new ActivationWindow();
                window.ShowDialog();
                return false;
            }
            return true;
        }
    }
}
