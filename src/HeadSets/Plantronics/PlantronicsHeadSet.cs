/*
 * Connects a Plantronics headset to the HeadSet base class. The Act* overrides pass PC-side call
 * and mute actions to the shared PlantronicsSdkAdapter.Adapter and report the outcome through
 * OnHeadSetEventOccurred: a result of 0 counts as success and any other value raises Error. SDK
 * notifications arrive through CallbackEvent, which ActInitialize subscribes and ActComplete
 * unsubscribes. CallbackEvent routes each notification by type to a handler that turns call,
 * device and mute states into headset events. isCallEndedByHeadSetEvent links these paths: a
 * headset-side call end sets it, and initialization, completion and most call actions clear it.
 * ActDeviceChanged pushes the PC's phone and mute state back onto the headset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace HeadSets.Plantronics
{
    /// <summary>
    /// Plantronicsのヘッドセットを表すクラス
    /// Represents a Plantronics headset
    /// </summary>
    public class PlantronicsHeadSet : HeadSet
    {
        /// <summary>
        /// The executing assembly's name, used as the tag on every trace line and also passed to
        /// EnumParamInfo and HeadSetConfig.Write.
        /// </summary>
        internal static readonly string Tag = Assembly.GetExecutingAssembly().GetName().Name;

        #region Fields

        /// <summary>
        /// Holds one built-in VID entry under key 1. It is not readonly because ActInitialize
        /// passes it by ref to HeadSetConfig.Load, which may replace it.
        /// </summary>
        private EnumParamInfo PlantronicsVID = new EnumParamInfo("PlantronicsVIDCount", 1, "", "PlantronicsVID{0}", new Dictionary<int, string>() { { 1, "047F" } }, Tag);

        /// <summary>
        /// Becomes true when the session manager reports a call end while the PC is off hook. It
        /// stays true until the next PC call action, and while it is true OnMuteStateChanged raises
        /// nothing.
        /// </summary>
        private bool isCallEndedByHeadSetEvent;

        #endregion Fields

        #region Enumerations

        /// <summary>
        /// The SDK sends call states as plain ints, and the handlers cast them by ordinal position:
        /// UNKNOWN is 0, ACCEPT_CALL is 1, CALL_ENDED is 8 and HOOK_IDLE is 26. Reordering or
        /// inserting members would therefore change which states are acted on. Only those three
        /// states trigger events; the other members just give readable trace text.
        /// </summary>
        private enum CallState
        {
            CALL_STATE_UNKNOWN,
            CALL_STATE_ACCEPT_CALL,
            CALL_STATE_TERMINATE_CALL,
            CALL_STATE_HOLD_CALL,
            CALL_STATE_RESUME_CALL,
            CALL_STATE_FLASH,
            CALL_STATE_CALL_IN_PROGRESS,
            CALL_STATE_CALL_RINGING,
            CALL_STATE_CALL_ENDED,
            CALL_STATE_TRANSFER_TO_HEADSET,
            CALL_STATE_TRANSFER_TO_SPEAKER,
            CALL_STATE_MUTEON,
            CALL_STATE_MUTEOFF,
            CALL_STATE_MOBILE_CALL_RINGING,
            CALL_STATE_MOBILE_CALL_IN_PROGRESS,
            CALL_STATE_MOBILE_CALL_ENDED,
            CALL_STATE_DON,
            CALL_STATE_DOFF,
            CALL_STATE_CALL_IDLE,
            CALL_STATE_PLAY,
            CALL_STATE_PAUSE,
            CALL_STATE_STOP,
            CALL_STATE_DTMF_KEY,
            CALL_STATE_REJECT_CALL,
            CALL_STATE_MAKE_CALL,
            CALL_STATE_HOOK,
            CALL_STATE_HOOK_IDLE,
            CALL_STATE_HOOK_DOCKED,
            CALL_STATE_HOOK_UNDOCKED,
            CALL_STATE_BASE_EVENT,
            CALL_STATE_CALL_ANSWERED_AND_ENDED,
            CALL_STATE_CALL_UNANSWERED_AND_ENDED,
            CALL_STATE_DEVICE_CHANGE,
            CALL_STATE_DEVICE_ARRIVED,
            CALL_STATE_DEVICE_REMOVED,
        }

        /// <summary>
        /// Uses the same ordinal cast as CallState: 1 means added, 2 means removed, and any other
        /// value is only traced.
        /// </summary>
        private enum DeviceState
        {
            DEV_STATE_UNKNOWN,
            DEV_STATE_ADDED,
            DEV_STATE_REMOVED,
        }

        #endregion Enumerations

        #region Properties

        /// <summary>
        /// If EnumValues is null this yields an empty sequence rather than null.
        /// </summary>
        public override IEnumerable<string> HeadSetVids => PlantronicsVID.EnumValues?.Select(item => item.Value) ?? new string[0];

        #endregion Properties

        #region Methods

        protected override int ActInitialize()
        {
            Logging.WriteTrace(Tag, nameof(ActInitialize));

            // 適応パラメーターを読み込む
            // Load adaptive parameters
            HeadSetConfig.Load(ref PlantronicsVID);
            HeadSetConfig.Write(Tag);

            // The handler is subscribed before Initialize, so any callback raised during
            // initialization already reaches CallbackEvent.
            PlantronicsSdkAdapter.Adapter.CallbackEvent += CallbackEvent;
            isCallEndedByHeadSetEvent = false;

            var result = PlantronicsSdkAdapter.Adapter.Initialize();
            // On failure the subscription made above stays in place and the nonzero result is
            // returned unchanged.
            if (result == 0)
            {
                // フォーカスし、かつ、電話ボタンを押下してモニター開始する以前に、ヘッドセットによる通話と判定させないために、
                // ミュートをOFFにし、かつ、終話をしておく
                PlantronicsSdkAdapter.Adapter.MuteOff();
                PlantronicsSdkAdapter.Adapter.EndCall();

                // Initialized is raised after the two reset calls, and their results are not
                // checked.
                OnHeadSetEventOccurred(HeadSetExEventKind.Initialized);
                return result;
            }

            OnHeadSetEventOccurred(HeadSetExEventKind.Error);
            return result;
        }

        protected override int ActComplete()
        {
            Logging.WriteTrace(Tag, nameof(ActComplete));

            // The flag is cleared before the reset calls, so mute callbacks they trigger are not
            // suppressed by a stale value.
            isCallEndedByHeadSetEvent = false;

            PlantronicsSdkAdapter.Adapter.MuteOff();
            PlantronicsSdkAdapter.Adapter.EndCall();

            // Complete runs before the unsubscribe, so callbacks raised by MuteOff, EndCall or
            // Complete can still be handled.
            var result = PlantronicsSdkAdapter.Adapter.Complete();
            // This runs even when Complete fails, so no later SDK callback reaches this instance.
            PlantronicsSdkAdapter.Adapter.CallbackEvent -= CallbackEvent;

            if (result == 0)
            {
                OnHeadSetEventOccurred(HeadSetExEventKind.Completed);
                return result;
            }

            OnHeadSetEventOccurred(HeadSetExEventKind.Error);
            return result;
        }

        /// <summary>
        /// vid and pid are ignored. The method always returns 0 because neither adjust method
        /// reports a result.
        /// </summary>
        protected override int ActDeviceChanged(string vid, string pid)
        {
            Logging.WriteTrace(Tag, nameof(ActDeviceChanged));

            AdjustPhoneState();
            AdjustMuteState();

            return 0;
        }

        /// <summary>
        /// Like the other SDK-backed Act methods, this returns the adapter's result unchanged: 0
        /// raises PhoneOutgoing and any other value raises Error.
        /// </summary>
        protected override int ActOutgoingCall()
        {
            Logging.WriteTrace(Tag, nameof(ActOutgoingCall));

            // Clearing the flag turns mute reporting back on for the new call.
            isCallEndedByHeadSetEvent = false;

            var result = PlantronicsSdkAdapter.Adapter.OutgoingCall();
            if (result == 0)
            {
                OnHeadSetEventOccurred(HeadSetExEventKind.PhoneOutgoing);
                return result;
            }

            OnHeadSetEventOccurred(HeadSetExEventKind.Error);
            return result;
        }

        /// <summary>
        /// A successful IncomingCall raises PhoneRinging.
        /// </summary>
        protected override int ActIncomingCall()
        {
            Logging.WriteTrace(Tag, nameof(ActIncomingCall));

            isCallEndedByHeadSetEvent = false;

            var result = PlantronicsSdkAdapter.Adapter.IncomingCall();
            if (result == 0)
            {
                OnHeadSetEventOccurred(HeadSetExEventKind.PhoneRinging);
                return result;
            }

            OnHeadSetEventOccurred(HeadSetExEventKind.Error);
            return result;
        }

        /// <summary>
        /// No SDK call is made and the flag is left untouched, so this always raises PhoneAccepted
        /// and returns 0.
        /// </summary>
        protected override int ActAcceptOutgoingCall()
        {
            Logging.WriteTrace(Tag, nameof(ActAcceptOutgoingCall));

            OnHeadSetEventOccurred(HeadSetExEventKind.PhoneAccepted);

            return 0;
        }

        protected override int ActAcceptIncomingCall()
        {
            Logging.WriteTrace(Tag, nameof(ActAcceptIncomingCall));

            isCallEndedByHeadSetEvent = false;

            // A successful accept is reported as PhoneOffHook.
            var result = PlantronicsSdkAdapter.Adapter.AcceptIncomingCall();
            if (result == 0)
            {
                OnHeadSetEventOccurred(HeadSetExEventKind.PhoneOffHook);
                return result;
            }

            OnHeadSetEventOccurred(HeadSetExEventKind.Error);
            return result;
        }

        protected override int ActEndCall()
        {
            Logging.WriteTrace(Tag, nameof(ActEndCall));

            // A PC-side hang-up clears a flag set earlier by a headset-side call end.
            isCallEndedByHeadSetEvent = false;

            var result = PlantronicsSdkAdapter.Adapter.EndCall();
            if (result == 0)
            {
                OnHeadSetEventOccurred(HeadSetExEventKind.PhoneOnHook);
                return result;
            }

            OnHeadSetEventOccurred(HeadSetExEventKind.Error);
            return result;
        }

        /// <summary>
        /// The flag is left alone; a result of 0 raises HSMuteMadeOn.
        /// </summary>
        protected override int ActMuteOn()
        {
            Logging.WriteTrace(Tag, nameof(ActMuteOn));

            var result = PlantronicsSdkAdapter.Adapter.MuteOn();
            if (result == 0)
            {
                OnHeadSetEventOccurred(HeadSetExEventKind.HSMuteMadeOn);
                return result;
            }

            OnHeadSetEventOccurred(HeadSetExEventKind.Error);
            return result;
        }

        /// <summary>
        /// Mirrors ActMuteOn, raising HSMuteMadeOff on 0.
        /// </summary>
        protected override int ActMuteOff()
        {
            Logging.WriteTrace(Tag, nameof(ActMuteOff));

            var result = PlantronicsSdkAdapter.Adapter.MuteOff();
            if (result == 0)
            {
                OnHeadSetEventOccurred(HeadSetExEventKind.HSMuteMadeOff);
                return result;
            }

            OnHeadSetEventOccurred(HeadSetExEventKind.Error);
            return result;
        }

        private void CallbackEvent(object sender, PlantronicsSdkAdapter.CallbackEventArgs e)
        {
            // The event type arrives as sender rather than in e. A sender that is not an EventType
            // falls back to the enum's default value and is dispatched as that value. Types with
            // no case below are only traced.
            var type = sender is PlantronicsSdkAdapter.EventType ? (PlantronicsSdkAdapter.EventType)sender : default(PlantronicsSdkAdapter.EventType);

            Logging.WriteTrace(Tag, $"{nameof(CallbackEvent)}: Type = {type.ToString()}, State = {e.Status.ToString(CultureInfo.InvariantCulture)}");

            switch (type)
            {
                case PlantronicsSdkAdapter.EventType.CALL_STATE_CHANGED_IN_CALL_EVENTSINK:
                    {
                        OnCallStateChangedInCallEventSink(e.Status);
                        break;
                    }
                case PlantronicsSdkAdapter.EventType.CALL_STATE_CHANGED_IN_SESSIONMANAGER_EVENTSINK:
                    {
                        OnCallStateChangedInSessionManagerEventSink(e.Status);
                        break;
                    }
                case PlantronicsSdkAdapter.EventType.DEVICE_STATE_CHANGED:
                    {
                        OnDeviceStateChanged(e.Status);
                        break;
                    }
                case PlantronicsSdkAdapter.EventType.MUTE_STATE_CHANGED:
                    {
                        OnMuteStateChanged(e.Status);
                        break;
                    }
                case PlantronicsSdkAdapter.EventType.ERROR_PISDK:
                    {
                        OnHeadSetEventOccurred(HeadSetExEventKind.Error);
                        break;
                    }
            }
        }

        private void OnCallStateChangedInCallEventSink(int state)
        {
            // Enum.TryParse accepts numeric text, so an undefined value still parses and logs as
            // its number. For example, 8 logs CALL_STATE_CALL_ENDED and 99 logs 99.
            var callState = Enum.TryParse(state.ToString(CultureInfo.InvariantCulture), out CallState parsed) ? parsed.ToString() : state.ToString(CultureInfo.InvariantCulture);

            Logging.WriteTrace(Tag, $"{nameof(OnCallStateChangedInCallEventSink)}: State = {callState}");

            // From this sink only ACCEPT_CALL (1) is acted on, and it is reported as
            // HSPhoneOnHook.
            switch ((CallState)state)
            {
                case CallState.CALL_STATE_ACCEPT_CALL:
                    {
                        OnHeadSetEventOccurred(HeadSetExEventKind.HSPhoneOnHook);
                        break;
                    }
            }
        }

        private void OnCallStateChangedInSessionManagerEventSink(int state)
        {
            var callState = Enum.TryParse(state.ToString(CultureInfo.InvariantCulture), out CallState parsed) ? parsed.ToString() : state.ToString(CultureInfo.InvariantCulture);

            Logging.WriteTrace(Tag, $"{nameof(OnCallStateChangedInSessionManagerEventSink)}: State = {callState}");

            // CALL_ENDED (8) acts only when the PC is off hook, while HOOK_IDLE (26) always raises
            // HSPhoneOnHook without setting the flag.
            switch ((CallState)state)
            {
                case CallState.CALL_STATE_CALL_ENDED:
                    {
                        if (HeadSetExtension.IsOffHook(HeadSetPhoneStatus))
                        {
                            // The flag is set before the event is raised, so mute callbacks that
                            // follow are ignored until the next PC call action clears it.
                            isCallEndedByHeadSetEvent = true;

                            // 相手を切断した
                            OnHeadSetEventOccurred(HeadSetExEventKind.HSPhoneOnHook);
                        }
                        break;
                    }
                case CallState.CALL_STATE_HOOK_IDLE:
                    {
                        OnHeadSetEventOccurred(HeadSetExEventKind.HSPhoneOnHook);
                        break;
                    }
            }
        }

        private void OnDeviceStateChanged(int state)
        {
            var devState = Enum.TryParse(state.ToString(CultureInfo.InvariantCulture), out DeviceState parsed) ? parsed.ToString() : state.ToString(CultureInfo.InvariantCulture);

            Logging.WriteTrace(Tag, $"{nameof(OnDeviceStateChanged)}: State = {devState}");

            switch ((DeviceState)state)
            {
                case DeviceState.DEV_STATE_ADDED:
                    {
                        // The adapter is told about the connection before any event is raised.
                        PlantronicsSdkAdapter.Adapter.HSConnected();

                        // HeadSetAdded is raised before HeadSetOperable; a removal raises only
                        // HeadSetInoperable.
                        OnHeadSetEventOccurred(HeadSetExEventKind.HeadSetAdded);
                        OnHeadSetEventOccurred(HeadSetExEventKind.HeadSetOperable);
                        break;
                    }
                case DeviceState.DEV_STATE_REMOVED:
                    {
                        PlantronicsSdkAdapter.Adapter.HSDisconnected();
                        
                        OnHeadSetEventOccurred(HeadSetExEventKind.HeadSetInoperable);
                        break;
                    }
            }
        }

        private void OnMuteStateChanged(int state)
        {
            // Only 1 maps to On; 0 and any other value map to Off.
            var hsMuteState = state == 1 ? HeadSetMuteStatus.On : HeadSetMuteStatus.Off;

            Logging.WriteTrace(Tag, $"{nameof(OnMuteStateChanged)}: State = {hsMuteState.ToString()}");
            
            // The trace above runs first, so suppressed changes are still logged.
            if (isCallEndedByHeadSetEvent) return;

            if (HeadSetExtension.IsOffHook(HeadSetPhoneStatus))
            {
                // The event fires only when the headset differs from the PC's mute status. For
                // example, with the PC at Off, a reported 1 raises HSMuteToggled and a reported 0
                // raises nothing.
                if (HeadSetMuteStatus != hsMuteState)
                {
                    OnHeadSetEventOccurred(HeadSetExEventKind.HSMuteToggled);
                }
            }
        }

        /// <summary>
        /// 有効な状態中、ヘッドセットの通話状態がPCの状態と異ななる場合、
        /// ヘッドセットの通話状態をPCの状態と合わせる
        /// </summary>
        private void AdjustPhoneState()
        {
            Logging.WriteTrace(Tag, nameof(AdjustPhoneState));

            // OffHook and Outgoing both send OutgoingCall, and any status without a case sends
            // nothing. Adapter results are not checked.
            switch (HeadSetPhoneStatus)
            {
                case HeadSetPhoneStatus.OnHook:
                    {
                        PlantronicsSdkAdapter.Adapter.EndCall();
                        break;
                    }
                case HeadSetPhoneStatus.OffHook:
                    {
                        PlantronicsSdkAdapter.Adapter.OutgoingCall();
                        break;
                    }
                case HeadSetPhoneStatus.Ringing:
                    {
                        PlantronicsSdkAdapter.Adapter.IncomingCall();
                        break;
                    }
                case HeadSetPhoneStatus.Outgoing:
                    {
                        PlantronicsSdkAdapter.Adapter.OutgoingCall();
                        break;
                    }
            }
        }

        /// <summary>
        /// 有効な状態中、ヘッドセットのミュート状態がPCの状態と異ななる場合、
        /// ヘッドセットのミュート状態をPCの状態と合わせる
        /// </summary>
        private void AdjustMuteState()
        {
            Logging.WriteTrace(Tag, nameof(AdjustMuteState));

            // A mute status other than On or Off sends nothing to the headset.
            switch (HeadSetMuteStatus)
            {
                case HeadSetMuteStatus.On:
                    {
                        PlantronicsSdkAdapter.Adapter.MuteOn();
                        break;
                    }
                case HeadSetMuteStatus.Off:
                    {
                        PlantronicsSdkAdapter.Adapter.MuteOff();
                        break;
                    }
            }
        }

        #endregion Methods
    }
}
