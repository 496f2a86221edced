/*
 * Contract for deciding whether a given assembly file should be excluded.
 */
namespace IXVEVO.SSF.WebService.DynamicLoading.Interfaces
{
    interface IAssemblyExcluder
    {
        bool IsExcluded(string assemblyFile);
    }
}
