/*
 * Declares enums in the Annotations namespace for assertion conditions, collection access kinds,
 * and implicit-use kinds and targets; the last three combine as bit flags.
 */
using System;

namespace TeltaLix.Annotations
{
    public enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3
    }

    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        /// <summary>
        /// Value 6 sets bit 4 plus the ModifyExistingContent bit, so a HasFlag test for
        /// ModifyExistingContent is also true here.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4,
    }
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Equals 7 (1|2|4); enum members may refer to members declared after them.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }
}
