using System;
using System.Windows;

namespace Installer
{
    /// <summary>
    /// The part of App that the XAML build generates from App.xaml (that build task does not run on
    /// Linux): the entry point and InitializeComponent. App.xaml sets no StartupUri and no resources.
    /// </summary>
    public partial class App : Application
    {
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
        }

        [STAThread]
        [System.Diagnostics.DebuggerNonUserCode]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
