// Stand-in for the COM interop assemblies SHDocVw (Internet Controls) and Shell32 (Shell Controls
// and Automation), which NuGet does not serve and COM does not run here. Only the members 035
// calls. No shell windows exist on this machine, so the window list is empty.
namespace SHDocVw
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>A shell/browser window (stands in for the COM coclass).</summary>
    public class InternetExplorer
    {
        public object Document { get; set; }

        public string FullName { get; set; }

        public void Quit()
        {
        }
    }

    /// <summary>The open shell windows: none on this machine.</summary>
    public class ShellWindows : IEnumerable
    {
        private readonly List<InternetExplorer> windows = new List<InternetExplorer>();

        public int Count
        {
            get { return windows.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return windows.GetEnumerator();
        }
    }
}

namespace Shell32
{
    /// <summary>A shell folder (stands in for the COM interface).</summary>
    public class Folder
    {
        public string Title { get; set; }

        public Folder ParentFolder { get; set; }
    }

    /// <summary>A folder view document (stands in for the COM interface).</summary>
    public class ShellFolderViewDual2
    {
        public Folder Folder { get; set; }
    }
}
