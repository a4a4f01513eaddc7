namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// How a remote host or handler picks the automation recipe to run.
    /// </summary>
    public enum SelectAutomationRecipyBy
    {
        None = 0,
        Automatic = 1,
        Barcode = 2,
        Filnename = 3,
        Manual = 4,
        ManuallyEnterBarcode = 5,
        Name = 6,
        NotImportant = 7,
        OnName = 8,
        RecipeName = 9,
        TestHandlerRecipeName = 10,
    }
}
