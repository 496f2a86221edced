using System;

// ReSharper disable once CheckNamespace
namespace SolutionsFrameworkService.Annotations
{
    /// <summary>
    /// Same values as the web service copy. Default equals Itself, which is 1.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,

        // ReSharper disable once InconsistentNaming
        WithMembers = Itself | Members
    }

    /// <summary>
    /// Used to indicate how methods, constructors and properties were used when not being used directly
    /// from usual C# code. Typically, this indicates the use of reflection and prevents ReSharper from
    /// highlighting these members as unused.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is 7, the three lowest flags combined. InstantiatedNoFixedConstructorSignature
        /// is 8 and is not part of Default.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }
}
