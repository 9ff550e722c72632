using System.Runtime.InteropServices;

// The uninstaller's single-instance mutex is named after this Guid (Program.Main).
[assembly: Guid("04E78107-6722-4AE6-8A77-54B71795ED0A")]
