/*
 * Contract for checking an assembly after it has been loaded.
 */
using System.Reflection;

namespace IXVEVO.SSF.WebService.DynamicLoading.Interfaces
{
    interface ILoadedAssemblyValidator
    {
        bool Validate(Assembly loadedAssemblyToValidate);
    }
}
