/*
 * Contract that supplies the assembly file paths the dynamic loader should consider.
 */
using System.Collections.Generic;

namespace IXVEVO.SSF.WebService.DynamicLoading.Interfaces
{
    internal interface IAssemblyFileFinder
    {
        IEnumerable<string> FindFiles();
    }
}
