/*
 * Defines the host-facing headset API: each public method forwards to a protected abstract Act
 * method that a subclass supplies, and returns its int unchanged. Subclasses report what happened
 * through OnHeadSetEventOccurred, which first records the PC's call and mute status and then
 * raises HeadSetEventOccurred. So the two status properties change only on that path, and handlers
 * already see the new values.
 */
using System;
using System.Collections.Generic;

namespace HeadSets
{
    /// <summary>
    /// ソフトフォンが操作するヘッドセットの基底クラス
    /// Base class of the headsets that the softphone drives
    /// </summary>
    public abstract class HeadSet
    {
        #region Events

        /// <summary>
        /// ヘッドセットのイベントをホストに渡す
        /// Hands each headset event to the host
        /// </summary>
        public event EventHandler<HeadSetExEventKind> HeadSetEventOccurred;

        #endregion Events

        #region Properties

        public abstract IEnumerable<string> HeadSetVids { get; }

        /// <summary>
        /// Starts at OnHook, and the mute at Off, the enums' first members, until an event changes
        /// them; the private setters leave OnHeadSetEventOccurred as the only writer.
        /// </summary>
        public HeadSetPhoneStatus HeadSetPhoneStatus { get; private set; }

        public HeadSetMuteStatus HeadSetMuteStatus { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The int comes straight from the subclass; the tests treat 0 as success and any other
        /// value as a refused call.
        /// </summary>
        public int Initialize() => ActInitialize();

        public int Complete() => ActComplete();

        public int DeviceChanged(string vid, string pid) => ActDeviceChanged(vid, pid);

        public int OutgoingCall() => ActOutgoingCall();

        public int IncomingCall() => ActIncomingCall();

        public int AcceptOutgoingCall() => ActAcceptOutgoingCall();

        public int AcceptIncomingCall() => ActAcceptIncomingCall();

        public int EndCall() => ActEndCall();

        public int MuteOn() => ActMuteOn();

        public int MuteOff() => ActMuteOff();

        protected abstract int ActInitialize();

        protected abstract int ActComplete();

        protected abstract int ActDeviceChanged(string vid, string pid);

        protected abstract int ActOutgoingCall();

        protected abstract int ActIncomingCall();

        protected abstract int ActAcceptOutgoingCall();

        protected abstract int ActAcceptIncomingCall();

        protected abstract int ActEndCall();

        protected abstract int ActMuteOn();

        protected abstract int ActMuteOff();

        /// <summary>
        /// PCの操作の結果で状態を更新し、イベントを発生させる
        /// Keeps the statuses after the PC's actions, then raises the event
        /// </summary>
        protected void OnHeadSetEventOccurred(HeadSetExEventKind kind)
        {
            // Only PC-side kinds move a status; HSPhoneOnHook, HSMuteToggled, Initialized, Error
            // and the device kinds raise the event with both statuses unchanged.
            switch (kind)
            {
                case HeadSetExEventKind.PhoneOutgoing:
                    {
                        HeadSetPhoneStatus = HeadSetPhoneStatus.Outgoing;
                        break;
                    }
                case HeadSetExEventKind.PhoneRinging:
                    {
                        HeadSetPhoneStatus = HeadSetPhoneStatus.Ringing;
                        break;
                    }
                // An accepted outgoing call and an answered incoming call both leave the PC off
                // hook; the tests see PhoneAccepted after AcceptOutgoingCall and PhoneOffHook
                // after AcceptIncomingCall.
                case HeadSetExEventKind.PhoneAccepted:
                case HeadSetExEventKind.PhoneOffHook:
                    {
                        HeadSetPhoneStatus = HeadSetPhoneStatus.OffHook;
                        break;
                    }
                case HeadSetExEventKind.PhoneOnHook:
                    {
                        HeadSetPhoneStatus = HeadSetPhoneStatus.OnHook;
                        break;
                    }
                case HeadSetExEventKind.HSMuteMadeOn:
                    {
                        HeadSetMuteStatus = HeadSetMuteStatus.On;
                        break;
                    }
                case HeadSetExEventKind.HSMuteMadeOff:
                    {
                        HeadSetMuteStatus = HeadSetMuteStatus.Off;
                        break;
                    }
            }

            // Raised after the switch, so a handler reading the statuses, as the console host
            // does, gets the values for this event.
            HeadSetEventOccurred?.Invoke(this, kind);
        }

        #endregion Methods
    }
}
