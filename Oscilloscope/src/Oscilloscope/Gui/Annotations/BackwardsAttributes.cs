using System;

namespace Oscilloscope.Gui.Annotations
{
    /// <summary>
    ///     Specify type of the Assertion Condition
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        ///     Marked parameter should be evaluated to <see langword="true" />
        /// </summary>
        IS_TRUE = 0,

        /// <summary>
        ///     Marked parameter should be evaluated to <see langword="false" />
        /// </summary>
        IS_FALSE = 1,

        /// <summary>
        ///     Marked parameter should be evaluated to <see langword="null" /> value
        /// </summary>
        IS_NULL = 2,

        /// <summary>
        ///     Marked parameter should be evaluated to not <see langword="null" /> value
        /// </summary>
        IS_NOT_NULL = 3
    }

    /// <summary>
    ///     Defines details of implicit usage kind
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Equals 1|2|4 = 7, so it excludes InstantiatedNoFixedConstructorSignature (8). Enum
        /// members may refer to members declared after them, so this order compiles.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>
        ///     Only entity marked with attribute considered used
        /// </summary>
        Access = 1,

        /// <summary>
        ///     Indicates implicit assignment to a member
        /// </summary>
        Assign = 2,

        /// <summary>
        ///     Indicates implicit instantiation of a type with fixed constructor signature.
        ///     That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        ///     Indicates implicit instantiation of a type
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8
    }

    /// <summary>
    ///     Specify what is considered to be used implicitly when marked
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default is 1, the same as Itself, and WithMembers works out to 1|2 = 3.
        /// </summary>
        Default = Itself,
        Itself = 1,

        /// <summary>
        ///     Members of entity marked with attribute are considered used
        /// </summary>
        Members = 2,

        /// <summary>
        ///     Entity marked with attribute and all its members considered used
        /// </summary>
        WithMembers = Itself | Members
    }

    /// <summary>
    ///     Collection access type.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>Method does not use or modify content of the collection.</summary>
        None = 0,

        /// <summary>Method only reads content of the collection but does not modify it.</summary>
        Read = 1,

        /// <summary>Method can change content of the collection but does not add new elements.</summary>
        ModifyExistingContent = 2,

        /// <summary>Method can add new elements to the collection.</summary>
        UpdatedContent = ModifyExistingContent | 4
    }
}
