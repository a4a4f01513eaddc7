/*
 * Backs the stack light operator view: it holds one editable stack light state and one selected
 * command, and its two commands push one or the other to the BalluffStacklight passed in. Each
 * command logs the operator action first and then calls the stack light. Exceptions from that call
 * go to Utils.HandleException instead of reaching the view. The default state and command are
 * built once in the constructor, and each later send uses whatever values they hold at that
 * moment.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SigmaTek.Base
{
    public class BalluffStackLightViewModel : ObservableObject
    {
        private readonly CancellationTokenSource cancellationTokenSource;

        public BalluffStacklight BalluffStacklight { get; private set; }

        public global::StacklightState.StacklightState StackLightState { get; private set; }

        public ICommand BalluffCommandSelectionChangedCommand { get; private set; }

        public ICommand SendBalluffStateToPLC_Command { get; private set; }

        /// <summary>
        /// Starts at the manual-settings command, the same command BalluffStacklight.SetState
        /// writes before any state values.
        /// </summary>
        public tBalluffCommands BalluffCommand { get; set; } = tBalluffCommands.Bc_9_ManualSettings;

        public BalluffStackLightViewModel(in SigmaTekBase sigmaTek, in BalluffStacklight balluffStacklight)
        {
            this.BalluffStacklight = balluffStacklight;

            BalluffCommandSelectionChangedCommand = new RelayCommand(SendBalluffCommand_Click, () => cancellationTokenSource == null);
            SendBalluffStateToPLC_Command = new RelayCommand(SendBalluffStateToPLC_Click, () => cancellationTokenSource == null);

            // BalluffStacklight.SetState uses segment IDs as indexes into its five segment slots,
            // so ID 0 drives Seg1Color and Seg1Data; an ID of 5 or more would throw there.
            StackLightState = new global::StacklightState.StacklightState()
            {
                BuzzerType = tBalluffBuzzerType.Pulsed,
                BlinkFrequency = default(tBalluffBlinkFrequency),
                BuzzerOn = false,
                BuzzerTime = 1,
                BuzzerVolume = 1,
                Mode = default(tBalluffMode),
                RunningSpeed = 1,
                DirTopDown = true,
                Segments = new List<IStacklightSegment>()
                {
                    new global::StacklightState.StacklightSegment() { SegmentId = 0, SegmentColor = SegmentColors.Red },
                    new global::StacklightState.StacklightSegment() { SegmentId = 1, SegmentColor = SegmentColors.Yellow },
                    new global::StacklightState.StacklightSegment() { SegmentId = 2, SegmentColor = SegmentColors.Blue },
                    new global::StacklightState.StacklightSegment() { SegmentId = 3, SegmentColor = SegmentColors.Green },
                }
            };
        }

        private void SendBalluffCommand_Click()
        {
            Utils45.OperatorLogSend(this, nameof(SendBalluffCommand_Click));
            try
            {
                this.BalluffStacklight.SetBalluffCommand(BalluffCommand);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void SendBalluffStateToPLC_Click()
        {
            Utils45.OperatorLogSend(this, nameof(SendBalluffStateToPLC_Click));
            try
            {
                // SetState also caches this same object, so a later ResendCachedStacklightState
                // replays it, including any edits made to it after this click.
                this.BalluffStacklight.SetState(StackLightState);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
