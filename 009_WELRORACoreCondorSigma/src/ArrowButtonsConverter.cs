/*
 * Maps a set of arrow-button flags to a single jog move by testing the flags one at a time in a
 * fixed order; the first flag found set decides the move, and nothing else is checked.
 */
using WELRORA.EasyJoysticks;
using WELRORA.SharedClasses;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Converts ArrowButtons values in the JogMoves values,
    /// using the method TryParseButton2JogMoves
    /// </summary>
    static class ArrowButtonsConverter
    {
        /// <summary>
        /// Try to parse the button into joystick moves.
        /// Only axis moves are supported (i.e. no requests to return)
        /// </summary>
        /// <param name="arrowButtons"></param>
        /// <param name="jogMoves"></param>
        public static bool TryParseButton2JogMoves(ArrowButtons arrowButtons, out JogMoves jogMoves)
        {
            // Order matters: when several flags are set, for example Left and Up together, only
            // the first test that matches counts, which gives Y_pos; Left and Right jog along Y
            // rather than X.
            if ((arrowButtons & ArrowButtons.Left) == ArrowButtons.Left)
            {
                jogMoves = JogMoves.Y_pos;
                return true;
            }
            if ((arrowButtons & ArrowButtons.Right) == ArrowButtons.Right)
            {
                jogMoves = JogMoves.Y_neg;
                return true;
            }

            if ((arrowButtons & ArrowButtons.LeftUp) == ArrowButtons.LeftUp)
            {
                jogMoves = JogMoves.Z_pos;
                return true;
            }
            if ((arrowButtons & ArrowButtons.LeftDown) == ArrowButtons.LeftDown)
            {
                jogMoves = JogMoves.Z_neg;
                return true;
            }

            if ((arrowButtons & ArrowButtons.Up) == ArrowButtons.Up)
            {
                jogMoves = JogMoves.X_pos;
                return true;
            }
            if ((arrowButtons & ArrowButtons.Down) == ArrowButtons.Down)
            {
                jogMoves = JogMoves.X_neg;
                return true;
            }

            // Z and C drive the AF axis, positive and negative, and are tested only after all six
            // arrow tests fail.
            if ((arrowButtons & ArrowButtons.Z) == ArrowButtons.Z)
            {
                jogMoves = JogMoves.AF_pos;
                return true;
            }

            if ((arrowButtons & ArrowButtons.C) == ArrowButtons.C)
            {
                jogMoves = JogMoves.AF_neg;
                return true;
            }

            // No tested flag is set, which includes an empty value, so the out value is None and
            // false tells the caller not to move.
            jogMoves = JogMoves.None;
            return false;
        }
    }
}
