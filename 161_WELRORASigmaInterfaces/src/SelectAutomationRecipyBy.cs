namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// How a remote host or handler picks the automation recipe to run. The callers' names for
    /// the same selection share one value (switch on the first name of each); ToString of such a
    /// value may give any of its names.
    /// </summary>
    public enum SelectAutomationRecipyBy
    {
        None = 0,
        Barcode = 2,
        /// <summary>MinoVel loader: the loader read the barcode.</summary>
        Automatic = Barcode,
        ManuallyEnterBarcode = 5,
        /// <summary>MinoVel loader: the barcode is entered by hand.</summary>
        Manual = ManuallyEnterBarcode,
        NotImportant = 7,
        RecipeName = 9,
        /// <summary>Rorze loader and SECS/GEM remote command.</summary>
        Name = RecipeName,
        /// <summary>MinoVel loader with a recipe name.</summary>
        OnName = RecipeName,
        /// <summary>SECS/GEM process job: the process program (recipe) name.</summary>
        Filnename = RecipeName,
        /// <summary>Tester core: the recipe the test handler selected.</summary>
        TestHandlerRecipeName = RecipeName,
    }
}
