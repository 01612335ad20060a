/*
 * Drives a PlantronicsHeadSet from console input. The first word of each line picks either a
 * HeadSet call or a user action on the static Hub. After each known command, a line shows whether
 * the Hub is running and the headset's line state, call id and mute. Headset events print with the
 * statuses as they stand when raised, and the loop ends at end of input.
 */
using System;
using System.Diagnostics;
using HeadSets.Plantronics;
using PlantronicsHub;

namespace HeadSets
{
    /// <summary>
    /// ソフトフォン（ホスト）の役：一行ずつコマンドを読み、ヘッドセットを操作する
    /// Plays the softphone (the host): reads commands, one a line, and drives the headset
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // Sends Trace output, including the adapter's messages for refused Hub calls, to the
            // console.
            Trace.Listeners.Add(new ConsoleTraceListener());
            var headSet = new PlantronicsHeadSet();
            headSet.HeadSetEventOccurred += (sender, kind) => Console.WriteLine($"event {kind}: phone {headSet.HeadSetPhoneStatus}, mute {headSet.HeadSetMuteStatus}");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Dropping empty entries keeps repeated spaces from adding words; a blank line
                // yields no words, becomes the empty string and falls to default.
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                switch (words.Length > 0 ? words[0] : "")
                {
                    case "init": headSet.Initialize(); break;
                    case "complete": headSet.Complete(); break;
                    case "vids": Console.WriteLine(string.Join(" ", headSet.HeadSetVids)); break;
                    // Needs exactly a vid and a pid, e.g. "changed 047F 0123"; any other word
                    // count falls to default.
                    case "changed" when words.Length == 3: headSet.DeviceChanged(words[1], words[2]); break;
                    case "out": headSet.OutgoingCall(); break;
                    case "in": headSet.IncomingCall(); break;
                    case "accept-out": headSet.AcceptOutgoingCall(); break;
                    case "accept-in": headSet.AcceptIncomingCall(); break;
                    case "end": headSet.EndCall(); break;
                    case "mute": headSet.MuteOn(); break;
                    case "unmute": headSet.MuteOff(); break;
                    case "talk": Hub.PressCallButton(); break;
                    case "mutekey": Hub.PressMuteButton(); break;
                    case "plug": Hub.Plug(); break;
                    case "unplug": Hub.Unplug(); break;
                    case "stop": Hub.Stop(); break;
                    case "start": Hub.Start(); break;
                    // continue skips the status line, so only known commands print it.
                    default: Console.WriteLine($"unknown command: {line}"); continue;
                }

                var device = Hub.Device;
                Console.WriteLine($"hub {(Hub.Running ? "running" : "stopped")}, headset {(device == null ? "unplugged" : $"{device.State} (call {device.CallId}), muted {device.Muted}")}");
            }
        }
    }
}
