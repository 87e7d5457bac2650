using System;
using System.Runtime.InteropServices;

namespace DalteVik.Worker
{
    /// <summary>
    /// What the service is doing, as far as the station's sleep is concerned.
    /// </summary>
    public enum ECOpState
    {
        WaitingForWork,
        Stopping
    }

    /// <summary>
    /// Keeps the station from sleeping while the service runs its task list, and lets it sleep
    /// again when the service stops.
    /// </summary>
    public class WindowsSleepBehaviorHelper
    {
        const uint ES_CONTINUOUS = 0x80000000;
        const uint ES_SYSTEM_REQUIRED = 0x00000001;

        [DllImport("kernel32.dll")]
        static extern uint SetThreadExecutionState(uint esFlags);

        public static readonly WindowsSleepBehaviorHelper Instance = new WindowsSleepBehaviorHelper();

        private ECOpState _state = ECOpState.Stopping;
        private bool _started;

        private WindowsSleepBehaviorHelper()
        {
        }

        public void Start()
        {
            _started = true;
            Apply();
        }

        public ECOpState ECOpState
        {
            get { return _state; }
            set
            {
                _state = value;
                Apply();
            }
        }

        private void Apply()
        {
            if (!_started)
                return;
            SetThreadExecutionState(_state == ECOpState.Stopping ? ES_CONTINUOUS : ES_CONTINUOUS | ES_SYSTEM_REQUIRED);
        }
    }
}
