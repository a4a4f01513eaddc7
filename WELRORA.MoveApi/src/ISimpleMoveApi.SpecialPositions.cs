namespace WELRORA.MoveApi
{
    public partial interface ISimpleMoveApi
    {
        /// <summary>
        /// Compares the current position with the named special positions, so the views show which
        /// one the stage is at (called after a move to one of them).
        /// </summary>
        void EvaluateSpecialPositions();
    }
}
