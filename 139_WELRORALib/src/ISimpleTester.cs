/*
 * Describes the test-level operations of a tester. These cover reading axis positions, preparing a
 * test, switching tool protection, touching down, running shear, pull or calibration moves,
 * stepping back, ending the test and recording errors. Each test move returns raw integer peak and
 * end values next to forces converted to doubles, plus lists of force results and measurement
 * events.
 */
using System;
using System.Collections.Generic;

namespace WELRORA.Lib
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface ISimpleTester
    {
        IAxisLinear iAxisZ
        {
            get;
        }

        double XPos { get; }

        double YPos { get; }

        double ZPos { get; }

        void Abort();

        string GetInfo();

        /// <summary>
        /// The requested sample frequency goes in and the realized one comes back as an out value.
        /// nullADCBeforeTest chooses whether the AD converter is nulled first.
        /// </summary>
        void InitTest(double sampleFrequency, out double realizedSampleFrequency, double expectedForceRange, int sizeMovingAverageFilter, bool nullADCBeforeTest);

        void EnableToolprotectionDestructiveTesting();

        void DisableToolProtection();

        /// <summary>
        /// moves the axes towards the surface with no measurement
        /// moves back to surface and starts measurement at the surface with higher velocity
        /// </summary>
        /// <param name="peakForce">[cN]</param>
        /// <param name="endForce">[cN]</param>
        bool TouchDown(TouchdownParameters touchdownParameters, out double touchdownPosition, out double surfacePosition, out int peakForceRaw, out int endForceRaw, out double peakForce, out double endForce);

        /// <summary>
        /// Each parameter object for fallback and non-destructive testing comes with a bool that
        /// enables it. Raw int peak and end values are returned alongside the double forces.
        /// </summary>
        void Shear(double testDistance,
                                double testVelocity,
                                bool enablefallback,
                                FallbackParameters fallbackParameters,
                                bool enableNonDestructive,
                                NonDestructiveParameters nonDestructiveParameters,
                                out int peakValue,
                                out int endValue,
                                out double peakForce,
                                out double endForce,
                                out List<ForceResults> forceResults,
                                out List<MeasurementEvent> measurementEvents);

        /// <summary>
        /// Uses the same parameter and output layout as Shear, for a pull move.
        /// </summary>
        void Pull(double testDistance,
                                double testVelocity,
                                bool enablefallback,
                                FallbackParameters fallbackParameters,
                                bool enableNonDestructive,
                                NonDestructiveParameters nonDestructiveParameters,
                                out int peakValue,
                                out int endValue,
                                out double peakForce,
                                out double endForce,
                                out List<ForceResults> forceResults,
                                out List<MeasurementEvent> measurementEvents);

        /// <summary>
        /// Like Shear and Pull, but without the fallback or non-destructive options.
        /// </summary>
        void Calibrate(double testDistance,
                                double testVelocity,
                                out int peakValue,
                                out int endValue,
                                out double peakForce,
                                out double endForce,
                                out List<ForceResults> forceResults,
                                out List<MeasurementEvent> measurementEvents);

        /// <summary>
        /// Steps back on Z alone at velocityZ. The overload below moves both Y and Z using a
        /// StepbackParametersZY set.
        /// </summary>
        void Stepback(double zPos, double velocityZ);

        void Stepback(double yPos, double zPos, StepbackParametersZY stepbackParameters);

        void EndTest(bool failed);

        void ControlAxesManually(bool on);

        #region errors

        /// <summary>
        /// The four AddError overloads take an error as a UI exception, any exception, a plain
        /// message or an extended error message.
        /// </summary>
        void AddError(ExceptionForUI ex);

        void AddError(Exception ex);

        void AddError(string msg);

        void AddError(ErrorMsgExtended errorMsg);

        #region axes configuration

        void SetAllPositions(Positions pos);
        #endregion axes configuration


        /// <summary>
        /// The only property in this interface that can be set as well as read.
        /// </summary>
        TesterStateStruct TesterStateStruct { get; set; }

        #endregion errors
    }
}
