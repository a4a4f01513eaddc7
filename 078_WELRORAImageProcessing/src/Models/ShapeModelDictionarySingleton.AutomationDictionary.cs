using System.Collections.Generic;

namespace WELRORA.ImageProcessing.Models
{
    public sealed partial class ShapeModelDictionarySingleton
    {
        /// <summary>
        /// The serialized shape models of the running automation by name (its run settings hold
        /// them); the automation hands them in before an image processing editor or run.
        /// </summary>
        public IDictionary<string, byte[]> ShapeModelDictionary { get; set; }

        /// <summary>
        /// Takes the automation's dictionary by reference, so models added or removed here are
        /// saved with the automation; null gives an empty dictionary.
        /// </summary>
        public void SetDictionary(IDictionary<string, byte[]> dictionary)
        {
            ShapeModelDictionary = dictionary ?? new Dictionary<string, byte[]>();
        }
    }
}
