/*
 * Wraps the static Hub as one shared instance. Commands go through Run, which turns any exception
 * from the Hub into a trace and -1. Hub events are re-raised on CallbackEvent with an EventType as
 * sender and the Hub's int as status. Initialize subscribes and Complete unsubscribes, so events
 * flow only between the two. The mute event is hooked on whichever Headset object is plugged in
 * when HSConnected runs.
 */
using System;
using PlantronicsHub;

namespace HeadSets.Plantronics
{
    /// <summary>
    /// Plantronics SDK（Plantronics Hub）へのアダプター、プロセスに一つ
    /// Adapter over the Plantronics SDK (Plantronics Hub), one per process
    /// </summary>
    public class PlantronicsSdkAdapter
    {
        #region Fields

        /// <summary>
        /// The Headset whose MuteChanged is hooked, kept so the same object is unhooked later; null
        /// when none is plugged in.
        /// </summary>
        private Headset device;

        /// <summary>
        /// Incremented before each new call, so the first call gets 1; answer and end reuse the
        /// latest value, and it advances even when the Hub refuses the call.
        /// </summary>
        private int callId;

        #endregion Fields

        #region Enumerations

        public enum EventType
        {
            CALL_STATE_CHANGED_IN_CALL_EVENTSINK,
            CALL_STATE_CHANGED_IN_SESSIONMANAGER_EVENTSINK,
            DEVICE_STATE_CHANGED,
            MUTE_STATE_CHANGED,
            ERROR_PISDK,
        }

        #endregion Enumerations

        #region Properties

        public static PlantronicsSdkAdapter Adapter { get; } = new PlantronicsSdkAdapter();

        #endregion Properties

        #region Events

        /// <summary>
        /// SDKのイベント（senderはEventType）
        /// An event from the SDK (the sender is its EventType)
        /// </summary>
        public event EventHandler<CallbackEventArgs> CallbackEvent;

        public class CallbackEventArgs(int status) : EventArgs
        {
            public int Status { get; } = status;
        }

        #endregion Events

        #region Methods

        /// <summary>
        /// Register throws when the Hub is not running, so Run returns -1 before any handler is
        /// added; each successful run adds the handlers again, and only Complete removes them.
        /// </summary>
        public int Initialize() => Run(nameof(Initialize), () =>
        {
            Hub.Register();
            Hub.SessionCallStateChanged += OnSessionCallStateChanged;
            Hub.CallStateChanged += OnCallStateChanged;
            Hub.DeviceStateChanged += OnDeviceStateChanged;
            Hub.Stopped += OnStopped;
            HSConnected();
        });

        /// <summary>
        /// Only removes handlers and sends no Hub command, so it is not wrapped in Run and returns
        /// 0; removing a handler that is not attached does nothing.
        /// </summary>
        public int Complete()
        {
            Hub.SessionCallStateChanged -= OnSessionCallStateChanged;
            Hub.CallStateChanged -= OnCallStateChanged;
            Hub.DeviceStateChanged -= OnDeviceStateChanged;
            Hub.Stopped -= OnStopped;
            HSDisconnected();
            return 0;
        }

        public int IncomingCall() => Run(nameof(IncomingCall), () => Hub.IncomingCall(++callId));

        public int OutgoingCall() => Run(nameof(OutgoingCall), () => Hub.OutgoingCall(++callId));

        public int AcceptIncomingCall() => Run(nameof(AcceptIncomingCall), () => Hub.AnswerCall(callId));

        public int EndCall() => Run(nameof(EndCall), () => Hub.TerminateCall(callId));

        public int MuteOn() => Run(nameof(MuteOn), () => Hub.SetMute(true));

        public int MuteOff() => Run(nameof(MuteOff), () => Hub.SetMute(false));

        /// <summary>
        /// つながったヘッドセットのミュートイベントを受ける（外れたものは外す）
        /// Hooks the mute event of the headset just plugged in (and unhooks the one removed)
        /// </summary>
        public void HSConnected()
        {
            // Unhooking first drops the handler on the previous Headset object, which Plug
            // replaces with a new one, so a removed headset raises nothing here.
            HSDisconnected();
            device = Hub.Device;
            device?.MuteChanged += OnMuteChanged;
        }

        public void HSDisconnected()
        {
            device?.MuteChanged -= OnMuteChanged;
            device = null;
        }

        /// <summary>
        /// SDKの呼び出しを実行し、拒否されたらトレースして非0を返す
        /// Runs a call on the SDK; when it is refused, traces it and returns non-zero
        /// </summary>
        private static int Run(string name, Action action)
        {
            try
            {
                action();
                return 0;
            }
            catch (Exception ex)
            {
                Logging.WriteTrace(PlantronicsHeadSet.Tag, $"{name}: {ex.Message}");
                return -1;
            }
        }

        /// <summary>
        /// The sender is the boxed EventType, not this adapter.
        /// </summary>
        private void Raise(EventType type, int status) => CallbackEvent?.Invoke(type, new CallbackEventArgs(status));

        private void OnCallStateChanged(int state) => Raise(EventType.CALL_STATE_CHANGED_IN_CALL_EVENTSINK, state);

        private void OnSessionCallStateChanged(int state) => Raise(EventType.CALL_STATE_CHANGED_IN_SESSIONMANAGER_EVENTSINK, state);

        private void OnDeviceStateChanged(int state) => Raise(EventType.DEVICE_STATE_CHANGED, state);

        private void OnMuteChanged(bool on) => Raise(EventType.MUTE_STATE_CHANGED, on ? 1 : 0);

        private void OnStopped() => Raise(EventType.ERROR_PISDK, 0);

        #endregion Methods
    }
}
