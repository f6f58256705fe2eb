/*
 * Each test builds a fresh Game, drives it with scripted string commands through Do, and asserts
 * on boat input, race state or how often a marker appears in Do's returned output. The using
 * declaration disposes each Game at the end of its test, so tests share no game state.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Xunit;

namespace Bowser.RCVehicle.Tests
{
    /// <summary>
    /// The rules and branches that the jobs rest on, one test for each path.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void PlacesPutTheBoatAheadFirstAndKeepTheOrderOfTiedBoats()
        {
            using var game = new Game();
            game.StartRace("race", remote: 2);
            game.Do("gate 0 2", "wait 20");
            // Only boat 2 passes gate 0, so it is 1st, and the tied boats 0, 1 and 3 keep their
            // index order as 2nd, 3rd and 4th.
            Assert.Equal(new[] { "2nd", "3rd", "1st", "4th" }, Enumerable.Range(0, 4).Select(boat => game.Boat(boat).positionText.text));
        }

        [Fact]
        public void DriveRampIsBoostedOnlyWhileTheDirectionChanges()
        {
            using var game = new Game();
            var physics = game.Boat(0).physics;
            game.Do("grab 0", "wait 1000", "stick right 0 1", "wait 200", "stick right 0 -1", "wait 100");
            // The drive force lags the stick, so reading it twice shows the ramp. It is 0.04 after
            // 100 ms of reversed stick and -0.08 after 200 ms.
            Assert.Equal(0.04f, physics.driveForceInput, 3);

            game.Do("wait 100");
            Assert.Equal(-0.08f, physics.driveForceInput, 3);
        }

        [Fact]
        public void TwoHandRemoteHeldInOneHandSendsNothing()
        {
            using var game = new Game();
            var input = game.Boat(0).physics.inputState;
            game.Do("grab 0 left", "stick left 1 0", "stick right 0 1", "trigger left 1", "wait 40");
            // The remote is held only in the left hand, so none of the stick or trigger moves may
            // reach steer, forward or reverse.
            Assert.Equal((0f, 0f, 0f), (input.steer, input.forward, input.reverse));
        }

        [Fact]
        public void OneHandRelativeReversesOnlyWhileTheTriggerIsUnderATenth()
        {
            using var game = new Game();
            var input = game.Boat(0).physics.inputState;
            game.Do("debug Set RCControls OneHandRelative", "grab 0 left", "stick left 0.5 -1", "stick right -1 1", "trigger left 0.09", "wait 20");
            // Steer comes from the left stick's x value of 0.5. A trigger of 0.09 is under the
            // tenth, so reverse is 1.
            Assert.Equal((0.5f, 0.09f, 1f), (input.steer, input.forward, input.reverse));

            game.Do("trigger left 0.1", "wait 20");
            // At exactly 0.1 the trigger is no longer under the tenth, so reverse drops to 0.
            Assert.Equal((0.5f, 0.1f, 0f), (input.steer, input.forward, input.reverse));
        }

        [Fact]
        public void AbsoluteStickFollowsTheHeadToBoatDirectionAndKeepsTheInputWithTheHeadAbove()
        {
            using var game = new Game();
            var input = game.Boat(0).physics.inputState;
            game.Do("debug Set RCControls Absolute", "grab 0 right", "wait 1500", "camera -3 1.6 -4", "stick right 0 1", "wait 20");
            Assert.Equal((0f, 1f, 0f), (input.steer, input.forward, input.reverse));

            // Moving the head to the side turns the same forward stick into full steer of -1 with
            // no forward.
            game.Do("camera 2 1.6 0", "wait 20");
            Assert.Equal(-1f, input.steer, 2);
            Assert.Equal(0f, input.forward, 2);

            // With the head raised above, the steer of -1 from before is kept even though the
            // stick changes.
            game.Do("camera -3 3 0", "stick right 1 0", "wait 20");
            Assert.Equal(-1f, input.steer, 2);
        }

        [Fact]
        public void AnUntakenRingDespawnsAfterItsLifetimeAndATakenOneDoesNot()
        {
            using var game = new Game();
            game.StartRace("onering");
            // No despawn shows by 9800 ms, but one shows by 10100 ms, so the lifetime ends between
            // the two.
            Assert.Equal(0, Game.Count(game.Do("wait 9800"), "OnRingDespawn"));
            Assert.Equal(1, Game.Count(game.Do("wait 300"), "OnRingDespawn"));
            Assert.Empty(JobTests.ShownRings(game));

            game.Do("wait 1000");
            var ring = Assert.Single(JobTests.ShownRings(game));
            Assert.Equal(1, Game.Count(game.Do($"ring {ring} 0", "wait 10500"), "OnRingDespawn"));
            Assert.Single(JobTests.ShownRings(game));
        }

        [Fact]
        public void ANewGrabCancelsTheInactivityReset()
        {
            using var game = new Game();
            game.StartRace("race");
            // A grab 10000 ms after release, then 15000 ms more, totals 25000 ms idle while the
            // race still runs.
            game.Do("release", "wait 10000", "grab 0", "wait 15000");
            Assert.Equal(RaceState.Running, game.Race.raceState);
            Assert.False(game.Race.isGameResetCountdownActive);
        }

        [Fact]
        public void CountdownTextChangesAtWholeSecondsLeft()
        {
            using var game = new Game();
            game.Do("grab 0", "wait 20", "click race", "wait 20");
            var texts = new Dictionary<int, string>();
            while (game.Race.raceState == RaceState.Countdown)
            {
                game.host.Step();
                // The key is the milliseconds left, and each step overwrites it, so the last text
                // shown at each value is kept.
                texts[game.Race.raceStartMillisecondTimestamp - PhotonNetwork.ServerTimestamp] = game.Menu.countdownText.text;
            }

            // The text is the count of seconds left rounded up, so 2020 shows 3, 2000 shows 2 and
            // 0 shows GO.
            Assert.Equal(new[] { "3", "2", "2", "1", "1", "GO" }, new[] { 2020, 2000, 1020, 1000, 20, 0 }.Select(left => texts[left]));
        }

        [Fact]
        public void ImpactsAreLimitedToOneIn300MillisecondsForTouchesAndForCollisionsEach()
        {
            using var game = new Game();
            // Three bumps inside 280 ms yield one impact.
            Assert.Equal(1, Game.Count(game.Do("bump 0 1", "bump 2 3", "wait 280", "bump 0 1"), "OnBoatImpact("));
            // At 320 ms the window has passed, and these three bumps are expected to yield two
            // impacts.
            Assert.Equal(2, Game.Count(game.Do("wait 40", "bump 0 1", "bump 0", "bump 1"), "OnBoatImpact("));
        }
    }
}
