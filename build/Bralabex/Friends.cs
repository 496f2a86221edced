[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SupportTests")]
