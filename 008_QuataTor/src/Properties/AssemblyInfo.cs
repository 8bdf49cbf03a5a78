using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Lantevex.QuataTor.Tests")]
