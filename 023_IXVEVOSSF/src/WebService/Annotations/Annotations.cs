/*
 * Flag enums that describe how a member or type is used implicitly, for example through
 * reflection; Default and WithMembers are combinations of the single-bit values.
 */
using System;

namespace IXVEVO.SSF.WebService.Annotations
{
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,

        // ReSharper disable once InconsistentNaming
        WithMembers = Itself | Members
    }

    [Flags]
    public enum ImplicitUseKindFlags
    {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }
}
