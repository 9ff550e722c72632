/*
 * Holds two string lists, UnselectedPath and SelectedPath, that callers set directly, and renders
 * both as text with each list joined by commas inside "<!" and "!>" markers.
 */
using System.Collections.Generic;
using System.Text;

namespace App.Markers
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class PathSelection
    {
        private List<string> unselectedPath;
        private List<string> selectedPath;

        public PathSelection()
        {
        }

        public List<string> UnselectedPath
        {
            get
            {
                return unselectedPath;
            }

            set
            {
                unselectedPath = value;
            }
        }

        public List<string> SelectedPath
        {
            get
            {
                return selectedPath;
            }

            set
            {
                selectedPath = value;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            string a;
            // A null list prints the same as an empty one, with nothing between the markers.
            if (UnselectedPath == null)
            {
                a = string.Empty;
            }
            else
            {
                // Unlike the list formatters, string.Join leaves no comma after the last entry.
                a = string.Join(",", UnselectedPath);
            }
            var b = SelectedPath != null ? string.Join(",", SelectedPath) : string.Empty;
            // Example: UnselectedPath ["a","b"] and SelectedPath null give "UnselectedPath:
            // <!a,b!>, SelectedPath: <!!>".
            sb.Append("UnselectedPath: <!" + a + "!>, ");
            sb.Append("SelectedPath: <!" + b + "!>");
            return sb.ToString();
        }
    }
}
