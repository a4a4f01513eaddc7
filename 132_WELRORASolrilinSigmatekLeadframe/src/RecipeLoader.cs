/*
 * Groups the recipe values of a leadframe magazine and registers them with the server base. All
 * eight objects are created by their initializers. The constructor puts the first four in
 * allServerObjects and appends MagazineLength, MagazineWidth, LeadframeWidth and UseRollersUp only
 * when the owning loader has UseAdjustMotors set. Parse forwards incoming values with the loader
 * to UpdateObject.
 */
using System.Collections.Generic;
using WELRORA.SigmaTek;
using WELRORA.SigmaTek.Base;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
    public class RecipeLoader : SigmaTekServer
    {
        #region Objects

        public SigmaTekObjectUInt NrOfSlots { get; private set; } = new SigmaTekObjectUInt { ObjectName = "NrOfSlots" };

        public SigmaTekObjectInt StackedMagazineHeight { get; private set; } = new SigmaTekObjectInt { ObjectName = "StackedMagazineHeight" };

        public SigmaTekObjectInt DistanceOuterSlots { get; private set; } = new SigmaTekObjectInt { ObjectName = "DistanceOuterSlots" };

        public SigmaTekObjectInt OffsetBottomMostSlot { get; private set; } = new SigmaTekObjectInt { ObjectName = "OffsetBottomMostSlot" };

        // Optional objects only have to be created if UseAdjustMotors is set.
        public SigmaTekObjectInt MagazineLength { get; private set; } = new SigmaTekObjectInt { ObjectName = "MagazineLength" };

        public SigmaTekObjectInt MagazineWidth { get; private set; } = new SigmaTekObjectInt { ObjectName = "MagazineWidth" };

        public SigmaTekObjectInt LeadframeWidth { get; private set; } = new SigmaTekObjectInt { ObjectName = "LeadframeWidth" };

        public SigmaTekObjectInt UseRollersUp { get; private set; } = new SigmaTekObjectInt { ObjectName = "UseRollersUp" };
        #endregion Objects

        private readonly SigmaTekBase sigmaTek;

        public RecipeLoader(in SigmaTekBasedLeadframeLoader leadframeLoader)
        {
            // The loader is stored as a SigmaTekBase, which the implicit conversion shows it
            // derives from; Parse passes this reference on.
            this.sigmaTek = leadframeLoader;

            allServerObjects = new List<SigmaTekObject>
            {
                NrOfSlots,
                StackedMagazineHeight,
                DistanceOuterSlots,
                OffsetBottomMostSlot
            };
            // The flag is read once, at construction. Changing UseAdjustMotors later neither adds
            // nor removes these objects from the list.
            if (leadframeLoader.UseAdjustMotors)
            {
                // AddRange appends after the first four, so with the flag set the list holds all
                // eight objects in declaration order.
                allServerObjects.AddRange(new List<SigmaTekObject>
                {
                    MagazineLength,
                    MagazineWidth,
                    LeadframeWidth,
                    UseRollersUp
                });
            }
        }

        public override void Parse(string format, string variableName, string objectName, uint value)
        {
            // Raw values are forwarded together with the loader reference stored as the base.
            UpdateObject(sigmaTek, format, variableName, objectName, value);
        }
    }
}
