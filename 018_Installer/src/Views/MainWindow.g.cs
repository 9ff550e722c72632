using System.Windows;
using System.Windows.Markup;

namespace Installer.Views
{
    /// <summary>
    /// The part of MainWindow that the XAML build generates from MainWindow.xaml (that build task does
    /// not run on Linux). MainWindow.xaml declares no properties, content or named elements, so there
    /// is nothing to load or connect.
    /// </summary>
    public partial class MainWindow : Window, IComponentConnector
    {
        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            _contentLoaded = true;
        }
    }
}
