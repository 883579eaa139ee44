/*
 * Checks that values set in a MainConfig section are written under the configuration directory and
 * read back by a new MainConfig.
 */
using System;
using System.IO;
using Xunit;

namespace PelvizaBaseControls.Tests;

public class MainConfigTests
{
    [Fact]
    public void SetValue_IsReadBackByANewMainConfig()
    {
        string saved = MainConfig.ConfigsDirectory;
        // Points the static directory at a temporary path two levels deep that does not exist yet.
        MainConfig.ConfigsDirectory = Path.Combine(Path.GetTempPath(), "config-" + Guid.NewGuid().ToString("N"), "sub");
        try
        {
            MainConfig config = new();
            SectionMainConfig devices = config.AddSection("devices");
            // Adding a section name that already exists returns the same section object.
            Assert.Same(devices, config.AddSection("devices"));
            devices.SetValue("ip", "127.0.0.1");
            devices.SetValue("text", "a=b <c> \"d\"");
            config.AddSection("other").SetValue("ip", "other");

            // The new instance reads what the first one stored. A key of the same name in another
            // section does not leak in, and an unknown key gives null.
            SectionMainConfig read = new MainConfig().AddSection("devices");
            Assert.Equal("127.0.0.1", read.GetValue("ip"));
            Assert.Equal("a=b <c> \"d\"", read.GetValue("text"));
            Assert.Null(read.GetValue("port"));
        }
        finally
        {
            // Deletes the parent of "sub", which is the whole folder made for this test, and
            // restores the static directory for other tests.
            Directory.Delete(Path.GetDirectoryName(MainConfig.ConfigsDirectory)!, true);
            MainConfig.ConfigsDirectory = saved;
        }
    }
}
