/*
 * Keeps a simulated light curtain's on flag and two beam flags under one lock. It calls the
 * failure callback given to Initialize whenever turning on, or a beam change, leaves the curtain
 * on with a beam broken. Turning off only clears the flag, and IsSafe reads the beams whether the
 * curtain is on or off.
 */
using System;
using System.ComponentModel.Composition;

namespace WELRORA.Mock.LightCurtain.ServiceUI
{
    /// <summary>
    /// Both beams start unbroken. While the curtain is on, breaking a beam reports the failed
    /// detection once, at the change (the real curtain polls its inputs instead).
    /// </summary>
    [PartNotDiscoverable]
    public class MockLightCurtainServiceUi : IMockLightCurtainServiceUi
    {
        private readonly object _lock = new object();
        private Action _onLightCurtainDetectedFailed;
        private bool _isOn;
        private bool _isLightDetected = true;
        private bool _isRedundantLightDetected = true;

        public void Initialize(Action onLightCurtainDetectedFailed)
        {
            _onLightCurtainDetectedFailed = onLightCurtainDetectedFailed;
            // The callback is stored before TurnOn, so a beam that is already broken at
            // initialization is reported at once.
            TurnOn();
        }

        public void TurnOn()
        {
            lock (_lock)
            {
                _isOn = true;
            }
            ReportIfBroken();
        }

        public void TurnOff()
        {
            lock (_lock)
            {
                _isOn = false;
            }
        }

        public bool IsOn()
        {
            lock (_lock)
            {
                return _isOn;
            }
        }

        public bool IsSafe()
        {
            lock (_lock)
            {
                return _isLightDetected && _isRedundantLightDetected;
            }
        }

        public bool IsLightDetected()
        {
            lock (_lock)
            {
                return _isLightDetected;
            }
        }

        public bool IsRedundantLightDetected()
        {
            lock (_lock)
            {
                return _isRedundantLightDetected;
            }
        }

        public void SetLightDetected(bool lightDetected)
        {
            lock (_lock)
            {
                _isLightDetected = lightDetected;
            }
            // Each set made while the curtain is on and a beam is broken reports again, even when
            // nothing changed; for example, restoring the main beam while the redundant one is
            // still broken invokes the callback.
            ReportIfBroken();
        }

        public void SetRedundantLightDetected(bool lightDetected)
        {
            lock (_lock)
            {
                _isRedundantLightDetected = lightDetected;
            }
            ReportIfBroken();
        }

        private void ReportIfBroken()
        {
            if (IsOn() && !IsSafe())
            {
                // Runs after the locks taken in IsOn and IsSafe are released, so the callback
                // holds no lock; before Initialize the callback is null and nothing is reported.
                _onLightCurtainDetectedFailed?.Invoke();
            }
        }
    }
}
