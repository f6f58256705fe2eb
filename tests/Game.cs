using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Bowser.RCVehicle;
using Bowser.RCVehicle.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bowser.RCVehicle.Tests
{
    /// <summary>
    /// The example's host on its default scene (or the keyboard harness), driven by host actions.
    /// </summary>
    sealed class Game : IDisposable
    {
        readonly StringWriter output = new StringWriter();
        public readonly Host host;

        public Game(bool tester = false)
        {
            host = new Host(output, tester);
        }

        public RCBoatFeatureData Feature => host.scene.feature;
        public RCRaceInfo Race => Feature.raceInfo;
        public RCMenuData Menu => Feature.menuData;

        public RCVehicleData Boat(int index) => Feature.rcControllers[index].vehicle;

        /// <summary>
        /// Runs the actions and returns what they printed.
        /// </summary>
        public string Do(params string[] lines)
        {
            var start = output.GetStringBuilder().Length;
            foreach (var line in lines)
            {
                host.Do(line);
            }
            return output.ToString().Substring(start);
        }

        /// <summary>
        /// Holds remote 0 in both hands, picks the mode and waits until the race runs.
        /// </summary>
        public string StartRace(string mode, int remote = 0) => Do($"grab {remote}", "wait 100", $"click {mode}", "wait 3100");

        public static int Count(string text, string what) => Regex.Matches(text, Regex.Escape(what)).Count;

        public void Dispose() => host.Dispose();
    }
}
