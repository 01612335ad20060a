/*
 * Tests PlantronicsHeadSet end to end against the static Hub through the shared adapter, checking
 * the exact sequence of HeadSetExEventKind values the host receives along with the Hub's line and
 * mute state. xUnit builds a fresh instance per test, so the constructor resets the settings file
 * and the Hub, and Dispose calls Complete to release the adapter's handlers. Start initializes,
 * runs setup calls and clears events; Expect checks and clears them, so each assertion covers only
 * what happened since the last one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HeadSets.Plantronics;
using PlantronicsHub;
using Xunit;
using static HeadSets.HeadSetExEventKind;

namespace HeadSets.Tests
{
    // The adapter and the Hub stand-in are one per process: the tests run one after another in this class.
    public class PlantronicsHeadSetTests : IDisposable
    {
        private static readonly string IniPath = Path.Combine(AppContext.BaseDirectory, "HeadSets.ini");

        private readonly PlantronicsHeadSet headSet = new PlantronicsHeadSet();

        private readonly List<HeadSetExEventKind> events = new List<HeadSetExEventKind>();

        public PlantronicsHeadSetTests()
        {
            // File.Delete does not throw when the file is absent, so every test begins with
            // default settings.
            File.Delete(IniPath);
            // The Hub is static, so a previous test's Stop or Unplug would carry over; Plug also
            // gives a fresh idle, unmuted Headset.
            Hub.Start();
            Hub.Plug();
            headSet.HeadSetEventOccurred += (sender, kind) => events.Add(kind);
        }

        public void Dispose() => headSet.Complete();

        private void Start(params Func<int>[] calls)
        {
            Assert.Equal(0, headSet.Initialize());
            Array.ForEach(calls, call => call());
            events.Clear();
        }

        private void Expect(params HeadSetExEventKind[] kinds)
        {
            // Compares order and count, so any extra event or a different order fails.
            Assert.Equal(kinds, events);
            events.Clear();
        }

        [Fact]
        public void StartUpEndsTheCallUnmutesAndWritesTheSettings()
        {
            // Puts the Hub in call 99 and muted before Initialize, which is expected to end the
            // call and unmute; with no file, the default count 1 and VID 047F are written back.
            Hub.OutgoingCall(99);
            Hub.SetMute(true);

            Assert.Equal(0, headSet.Initialize());

            Expect(Initialized);
            Assert.Equal(LineState.Idle, Hub.Device.State);
            Assert.False(Hub.Device.Muted);
            Assert.Equal(new[] { "PlantronicsVIDCount=1", "PlantronicsVID1=047F" }, File.ReadAllLines(IniPath));
        }

        [Fact]
        public void StartUpWithTheHubStoppedRaisesError()
        {
            Hub.Stop();

            Assert.NotEqual(0, headSet.Initialize());
            Expect(Error);
        }

        [Fact]
        public void VidsComeFromTheSettingsFileOrTheDefault()
        {
            Assert.Equal(new[] { "047F" }, headSet.HeadSetVids);

            File.WriteAllLines(IniPath, new[] { "PlantronicsVIDCount=2", "PlantronicsVID2=0B0E" });
            Start();
            Assert.Equal(new[] { "047F", "0B0E" }, headSet.HeadSetVids);
            Assert.Equal(new[] { "PlantronicsVIDCount=2", "PlantronicsVID1=047F", "PlantronicsVID2=0B0E" }, File.ReadAllLines(IniPath));

            // "two" fails to parse, so the count falls back to 1 and only PlantronicsVID1 is read,
            // giving 1234.
            File.WriteAllLines(IniPath, new[] { "PlantronicsVIDCount=two", "PlantronicsVID1=1234", "PlantronicsVID2=0B0E" });
            Start();
            Assert.Equal(new[] { "1234" }, headSet.HeadSetVids);
        }

        [Fact]
        public void OutgoingCallIsAcceptedOffHook()
        {
            Start();

            headSet.OutgoingCall();
            Assert.Equal(LineState.InCall, Hub.Device.State);
            // The Hub is already InCall after OutgoingCall; accepting is expected to report
            // PhoneAccepted.
            headSet.AcceptOutgoingCall();

            Expect(PhoneOutgoing, PhoneAccepted);
            Assert.Equal(HeadSetPhoneStatus.OffHook, headSet.HeadSetPhoneStatus);
        }

        [Fact]
        public void IncomingCallRingsAndIsAccepted()
        {
            Start();

            headSet.IncomingCall();
            Assert.Equal(LineState.Ringing, Hub.Device.State);
            headSet.AcceptIncomingCall();

            Expect(PhoneRinging, PhoneOffHook);
            Assert.Equal(LineState.InCall, Hub.Device.State);
            Assert.Equal(HeadSetPhoneStatus.OffHook, headSet.HeadSetPhoneStatus);
        }

        [Fact]
        public void EndCallLeavesTheHeadsetIdle()
        {
            Start(headSet.OutgoingCall);

            headSet.EndCall();

            Expect(PhoneOnHook);
            Assert.Equal(LineState.Idle, Hub.Device.State);
            Assert.Equal(HeadSetPhoneStatus.OnHook, headSet.HeadSetPhoneStatus);
        }

        [Fact]
        public void MuteFromThePcSetsTheHeadsetOrFailsWithoutOne()
        {
            Start();

            headSet.MuteOn();
            Assert.True(Hub.Device.Muted);
            headSet.MuteOff();
            Assert.False(Hub.Device.Muted);
            Expect(HSMuteMadeOn, HSMuteMadeOff);

            Hub.Unplug();
            events.Clear();
            Assert.NotEqual(0, headSet.MuteOn());
            Expect(Error);
            Assert.Equal(HeadSetMuteStatus.Off, headSet.HeadSetMuteStatus);
        }

        [Fact]
        public void CallButtonHangsUpAndSilencesTheMuteButtonUntilThePcActs()
        {
            Start(headSet.IncomingCall);
            // Pressing while ringing answers on the Hub (InCall, CallStateChanged 1), yet the host
            // is expected to receive HSPhoneOnHook.
            Hub.PressCallButton();
            Expect(HSPhoneOnHook);
            Assert.Equal(LineState.InCall, Hub.Device.State);

            headSet.AcceptIncomingCall();
            events.Clear();
            Hub.PressCallButton();
            // After the hang-up, this mute press is expected to raise nothing.
            Hub.PressMuteButton();
            Expect(HSPhoneOnHook);
            Assert.Equal(LineState.Idle, Hub.Device.State);

            headSet.OutgoingCall();
            events.Clear();
            // Two presses after a new PC call yield one HSMuteToggled, the second being ignored
            // until the PC acts again.
            Hub.PressMuteButton();
            Hub.PressMuteButton();
            Expect(HSMuteToggled);
        }

        [Fact]
        public void MuteButtonIsReportedOnlyDuringAPcCall()
        {
            Start();
            // Outside a PC call the mute button reports nothing.
            Hub.PressMuteButton();
            Expect();

            headSet.OutgoingCall();
            Hub.SetMute(false);
            events.Clear();
            Hub.PressMuteButton();
            Expect(HSMuteToggled);
        }

        [Fact]
        public void UnplugAndPlugAreReportedAndTheNewHeadsetIsHeard()
        {
            Start(headSet.OutgoingCall);
            Hub.Unplug();
            Expect(HeadSetInoperable);
            // A new Headset object replaces the old one; the later mute press shows its
            // MuteChanged is hooked.
            Hub.Plug();
            Expect(HeadSetAdded, HeadSetOperable);

            Hub.PressMuteButton();
            Expect(HSMuteToggled);
        }

        [Fact]
        public void DeviceChangedPutsTheNewHeadsetBackInTheMutedCall()
        {
            Start(headSet.OutgoingCall, headSet.AcceptOutgoingCall, headSet.MuteOn);
            Hub.Unplug();
            Hub.Plug();

            // DeviceChanged is expected to restore the call and the mute on the newly plugged
            // headset.
            Assert.Equal(0, headSet.DeviceChanged("047F", "0123"));

            Assert.Equal(LineState.InCall, Hub.Device.State);
            Assert.True(Hub.Device.Muted);
        }

        [Fact]
        public void HubStoppingRaisesErrorAndRefusesCalls()
        {
            Start();
            Hub.Stop();
            Expect(Error);

            // The refused call returns non-zero and raises Error while the PC status stays OnHook.
            Assert.NotEqual(0, headSet.OutgoingCall());
            Expect(Error);
            Assert.Equal(HeadSetPhoneStatus.OnHook, headSet.HeadSetPhoneStatus);
        }

        [Fact]
        public void ShutDownEndsTheCallUnmutesAndUnhooks()
        {
            Start(headSet.OutgoingCall, headSet.MuteOn);

            Assert.Equal(0, headSet.Complete());

            Expect(Completed);
            Assert.Equal(LineState.Idle, Hub.Device.State);
            Assert.False(Hub.Device.Muted);
            // After Complete, neither the headset's mute event nor the Hub's device event reaches
            // the host.
            Hub.PressMuteButton();
            Hub.Unplug();
            Expect();
        }
    }
}
