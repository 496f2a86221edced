[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ObvoFen")]
