using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using Quatarex;
using Xunit;

namespace Quatarex.Tests
{
    public class StartupResourceTests
    {
        // App's StartupUri "MainWindow.xaml" is resolved against the application root, and the
        // settings dialog loads "/Quatarex;component/settingwindow.xaml": both BAMLs must stand there.
        [Fact]
        public void StartupWindowAndSettingDialogBamlStandAtTheRoot()
        {
            List<string> names = new List<string>();
            using (Stream stream = typeof(SysInfo).Assembly.GetManifestResourceStream("Quatarex.g.resources"))
            using (ResourceReader reader = new ResourceReader(stream))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    names.Add((string)entry.Key);
                }
            }
            Assert.Contains("mainwindow.baml", names);
            Assert.Contains("settingwindow.baml", names);
        }
    }
}
