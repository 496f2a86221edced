/*
 * Contract for checking an assembly file by path before loading, with an error message.
 */
namespace IXVEVO.SSF.WebService.DynamicLoading.Interfaces
{
    internal interface IAssemblyFileValidator
    {
        bool Validate(string assemblyFileToValidate);
        string GenericErrorMessage { get; }
    }
}
