using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("t1.Tests")]
