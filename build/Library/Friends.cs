[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("LibraryExamples")]
