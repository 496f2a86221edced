/*
 * Contract for loading an assembly from a file path into a usable Assembly.
 */
using System.Reflection;

namespace IXVEVO.SSF.WebService.DynamicLoading.Interfaces
{
    interface IAssemblyLoaderHP
    {
        Assembly Load(string assemblyFile);
    }
}
