namespace WELRORA.LightCurtain.ServiceUI
{
    public partial interface ILightCurtainServiceUi
    {
        /// <summary>
        /// True when both sensors detect light; the recipe engine resumes a paused run only then.
        /// </summary>
        bool IsSafe();
    }
}
