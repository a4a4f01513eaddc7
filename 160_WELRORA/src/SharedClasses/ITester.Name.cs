namespace WELRORA.SharedClasses
{
    public partial interface ITester
    {
        /// <summary>
        /// The tester's name, shown in reports beside its serial number.
        /// </summary>
        string Name { get; }
    }
}
