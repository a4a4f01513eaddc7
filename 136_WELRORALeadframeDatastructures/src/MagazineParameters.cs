using WELRORA.SigmaInterfaces;

namespace WELRORA.LeadframeDatastructures
{
    /// <summary>
    /// Recipe of one magazine type, lengths in metres: its slots and size.
    /// </summary>
    public partial class MagazineParameters : IMagazineParameters
    {
        public MagazineParameters()
        {
        }

        /// <summary>
        /// A copy to edit, so the original stays as it is until the edit is accepted.
        /// </summary>
        public MagazineParameters(MagazineParameters other)
        {
            Name = other.Name;
            Description = other.Description;
            NrOfSlots = other.NrOfSlots;
            StackedMagazineHeight = other.StackedMagazineHeight;
            DistanceOuterSlots = other.DistanceOuterSlots;
            OffsetBottomMostSlot = other.OffsetBottomMostSlot;
            MagazineLength = other.MagazineLength;
            MagazineWidth = other.MagazineWidth;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public uint NrOfSlots { get; set; }
        public double StackedMagazineHeight { get; set; }
        public double DistanceOuterSlots { get; set; }
        public double OffsetBottomMostSlot { get; set; }
        public double MagazineLength { get; set; }
        public double MagazineWidth { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
