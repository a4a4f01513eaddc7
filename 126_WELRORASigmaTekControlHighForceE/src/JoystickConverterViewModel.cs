namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    /// <summary>
    /// ViewModel used only for binding UI elements in <see cref="JoystickConverterView"/>. Do not use!
    /// </summary>
    class JoystickConverterViewModel
    {
        // !!!Do not use!!! only for binding purpose

        public JoystickConverterViewModel()
        {
            // empty
        }
    }
}
