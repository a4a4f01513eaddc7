namespace WELRORA.NuGet.GenICam
{
    /// <summary>
    /// The kind of value a parameter holds. The code names some kinds in more than one way
    /// (Int/Integer, Bool/Boolean, Double/Float, Enum/Enumeration); those names are one value.
    /// </summary>
    public enum GenICamParameterType
    {
        Unknown,
        Integer,
        Float,
        Boolean,
        String,
        Enumeration,
        Command,
        Register,
        Category,
        Group,
        StructEntry,
        Int = Integer,
        Bool = Boolean,
        Double = Float,
        Enum = Enumeration,
    }

    public enum GenICamVisibility
    {
        Beginner,
        Expert,
        Guru,
        Invisible,
    }

    /// <summary>
    /// Access to a parameter. None (also named NI, not implemented) means no access was declared.
    /// </summary>
    public enum GenICamAccessType
    {
        None,
        ReadOnly,
        WriteOnly,
        ReadWrite,
        NI = None,
    }

    /// <summary>
    /// The files in a camera's persistent memory (GenICam FileSelector).
    /// </summary>
    public enum FileSelection
    {
        BaseFile,
        ExtendedFile,
        PersistentMemoryExtended = ExtendedFile,
    }

    /// <summary>
    /// The operation on a camera file (GenICam FileOperationSelector).
    /// </summary>
    public enum FileOperationSelection
    {
        Open,
        Close,
        Read,
        Write,
    }
}
