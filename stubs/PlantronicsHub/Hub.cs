// Stand-in for Plantronics Hub, the program that runs the Plantronics SDK, and for one headset on it.
// Not the vendor's code: written from what PlantronicsSdkAdapter calls, for the example host and the tests.
using System;

namespace PlantronicsHub
{
    public enum LineState
    {
        Idle,
        Ringing,
        InCall,
    }

    public class Headset
    {
        public LineState State { get; internal set; }

        public int CallId { get; internal set; }

        public bool Muted { get; internal set; }

        // The mute button changed the mute (true: on)
        public event Action<bool> MuteChanged;

        internal void PressMuteButton()
        {
            Muted = !Muted;
            MuteChanged?.Invoke(Muted);
        }
    }

    public static class Hub
    {
        public static bool Running { get; private set; } = true;

        // The headset plugged in, null when none
        public static Headset Device { get; private set; } = new Headset();

        // The call events (1: accept call), the session manager's call states (8: call ended), a headset plugged in or out (1: added, 2: removed)
        public static event Action<int> CallStateChanged, SessionCallStateChanged, DeviceStateChanged;

        public static event Action Stopped;

        #region Commands

        public static void Register() => Ready(false);

        public static void IncomingCall(int callId) => Command(callId, LineState.Ringing);

        public static void OutgoingCall(int callId) => Command(callId, LineState.InCall);

        public static void AnswerCall(int callId) => Command(callId, LineState.InCall);

        public static void TerminateCall(int callId) => Command(callId, LineState.Idle);

        public static void SetMute(bool on) => Ready(true).Muted = on;

        private static void Command(int callId, LineState state)
        {
            var device = Ready(true);
            device.CallId = callId;
            device.State = state;
        }

        private static Headset Ready(bool needsHeadset)
        {
            if (!Running)
            {
                throw new InvalidOperationException("Plantronics Hub is not running");
            }

            if (needsHeadset && Device == null)
            {
                throw new InvalidOperationException("No headset is plugged in");
            }

            return Device;
        }

        #endregion Commands

        #region User actions

        public static void PressCallButton()
        {
            switch (Device?.State)
            {
                case LineState.Ringing:
                    {
                        Device.State = LineState.InCall;
                        CallStateChanged?.Invoke(1);
                        break;
                    }
                case LineState.InCall:
                    {
                        Device.State = LineState.Idle;
                        SessionCallStateChanged?.Invoke(8);
                        break;
                    }
            }
        }

        public static void PressMuteButton() => Device?.PressMuteButton();

        public static void Plug()
        {
            Device = new Headset();
            DeviceStateChanged?.Invoke(1);
        }

        public static void Unplug()
        {
            Device = null;
            DeviceStateChanged?.Invoke(2);
        }

        public static void Stop()
        {
            Running = false;
            Stopped?.Invoke();
        }

        public static void Start() => Running = true;

        #endregion User actions
    }
}
