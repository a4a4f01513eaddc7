namespace WELRORA.CondorSigma
{
    public partial interface IMethod
    {
        /// <summary>
        /// A new work sample was started for this method (by the test screen or an automation).
        /// </summary>
        void NewSampleStarted();
    }
}
