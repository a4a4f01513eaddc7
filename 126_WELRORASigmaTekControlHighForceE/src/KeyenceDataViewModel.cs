namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    using WELRORA.UtilsManaged;

    /// <summary>
    /// ViewModel used only for binding UI elements in <see cref="KeyenceDataView"/>.
    /// </summary>
    class KeyenceDataViewModel
    {
        // !!!Do not use!!! only for binding purpose

        public KeyenceDataViewModel()
        {
            // empty
        }
    }
}
