using System.Runtime.CompilerServices;

// The tests reach the core's internal classes, for example AccountManager with a repository of their own.
[assembly: InternalsVisibleTo("Lantevex.QuataTor.Tests")]
