using System;
using System.IO;
using System.Windows;
using DordeVan.Properties;
using PdfSharp.Fonts;

namespace DordeVan {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        protected override void OnStartup(StartupEventArgs e) {
            // The first run keeps its files in a folder under the user's documents.
            if (string.IsNullOrEmpty(Settings1.Default.AppDir)) {
                Settings1.Default.RootDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "I2");
                Settings1.Default.AppDir = Path.Combine(Settings1.Default.RootDir, "EMMA");
                Settings1.Default.Save();
            }
            GlobalFontSettings.FontResolver = new CalibriFontResolver();
            base.OnStartup(e);
        }
    }
}
