namespace WELRORA.SharedClasses
{
    /// <summary>
    /// The Xml around OLFF and OLM supports multiple ControlTypes
    /// with magic numbers
    /// The code that defines these magic numbers is left opne-to-the-public for historic reasons
    /// </summary>
    public class FieldControlTypesMagicNumbers
    {
        public const byte SelectAddText = 0;
        public const byte SelectOnlyText = 1;
        public const byte SelectOnlyImagesText = 2;
        public const byte AddOnlyText = 3;
        public const byte CalendarText = 4;
        public const byte SelectAddTextbox = 5;
    }
}
