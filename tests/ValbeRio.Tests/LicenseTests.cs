/*
 * Checks that a new, empty profile folder reports no activation, and that asking does not create a
 * licence file there.
 */
using ValbeRio.Activation;
using Xunit;

namespace ValbeRio.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void A_profile_without_a_licence_file_is_not_activated()
        {
            // Both variables point at one unique folder, so the lookup sees an empty profile
            // whichever of them it reads.
            string profile = Path.Combine(Path.GetTempPath(), "valberio-profile-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", profile);
            Environment.SetEnvironmentVariable("APPDATA", profile);

            Assert.False(LicenseManager.IsActivated());
            Assert.False(File.Exists(Path.Combine(profile, "ZallaNix", "license.dat")));
        }
    }
}
