[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("IxviDex.Tests")]
