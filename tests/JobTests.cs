/*
 * Drives the example scene through Game, which feeds text actions such as grab, wait, stick, gate
 * and ring to the host and returns what they printed. The tests then check the feature's data, the
 * scene objects and the printed calls. Each test builds its own Game and disposes it at the end;
 * Job07 and Job08 build a second one, and Job15 builds two from the start. Tests run one at a time
 * because Game.cs turns parallel runs off, and the engine stub keeps a single static list of live
 * objects for every game in the process. Sync copies the owner's observed state into a second game
 * the way Photon serialization would, so Job15 can compare an owner with its copy.
 */
using System.Linq;
using Bowser.RCVehicle.Example;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;
using SurfaceState = Bowser.RCVehicle.RCVehiclePhysicsData.SurfaceState;

namespace Bowser.RCVehicle.Tests
{
    /// <summary>
    /// One test for each job of the feature, through RCBoatFeature on the example's scene.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Job01_KeyboardDrivesSteersAndReversesTheTesterBoat()
        {
            // The tester flag builds the keyboard harness instead of the default scene, and its
            // boat's rigidbody is read directly.
            using var game = new Game(tester: true);
            var body = game.host.scene.tester.vehicleData.myRigidbody;

            // The first second lets the boat settle before w is held; a further second of throttle
            // must carry it past 1 along z.
            game.Do("wait 1000", "keys w", "wait 1000");
            Assert.True(body.position.z > 1f);

            var forward = body.position;
            // Holding down must carry the boat back by more than 0.5 from where forward driving
            // left it, so reverse moves it rather than only stopping it.
            game.Do("keys down", "wait 2000");
            Assert.True(body.position.z < forward.z - 0.5f);

            // Releasing down and holding d for a second must yaw the boat by 30 to 180 degrees;
            // the wide band checks only the direction of the turn.
            game.Do("keys up d", "wait 1000");
            Assert.InRange(body.rotation.eulerAngles.y, 30f, 180f);
        }

        [Fact]
        public void Job02_PhysicsDropsFloatsRampsLevelsAndBlocksDriveInCountdown()
        {
            using var game = new Game();
            var physics = game.Boat(0).physics;
            var body = physics.myRigidbody;

            // 200 ms after the grab the boat is still falling from its spawn height, with the
            // in-air drag of 1.
            game.Do("grab 0", "wait 200");
            Assert.True(body.velocity.y < -0.5f);
            Assert.Equal(1f, body.drag);

            // Once the boat is on the water, drag is 25. With the right stick held fully forward,
            // the drive input reads 0.18 after 200 ms, not the raw stick value of 1, and the boat
            // already moves forward.
            game.Do("wait 1000", "stick right 0 1", "wait 200");
            Assert.InRange(body.position.y, -0.1f, 0f);
            Assert.Equal(25f, body.drag);
            Assert.Equal(0.18f, physics.driveForceInput, 3);
            Assert.True(body.velocity.z > 0.5f);

            body.rotation = Quaternion.Euler(30f, 0f, 0f);
            game.Do("wait 2000");
            // The expected pitch is 30 degrees times 0.97 raised to 100, about 1.43 degrees, so
            // the test expects a hundred equal decays during the 2000 ms wait.
            Assert.Equal(30f * Mathf.Pow(0.97f, 100f), body.rotation.eulerAngles.x, 1);

            // During the countdown the drive input is held at 0 even though the right stick is
            // still fully forward.
            game.Do("click race", "wait 1000");
            Assert.Equal(RaceState.Countdown, game.Race.raceState);
            Assert.Equal(0f, physics.driveForceInput);
        }

        [Fact]
        public void Job03_SurfaceEffectsSwitchInTheAirAndBackOnTheWater()
        {
            using var game = new Game();
            var boat = game.Boat(0);
            var wake = (SurfaceStateParticleSystem)boat.surfaceStateEffects[0];
            var trail = (SurfaceStateTrailRenderer)boat.surfaceStateEffects[1];
            var spray = (SurfaceStateRendererToggle)boat.surfaceStateEffects[2];

            // The state still reads Grounded at 180 ms and InAir by 220 ms. In the air the wake
            // and trail stop and the spray renderer turns on; a second later, back on the water,
            // each one flips back.
            game.Do("wait 180");
            Assert.Equal(SurfaceState.Grounded, boat.physics.surfaceState);

            game.Do("wait 40");
            Assert.Equal(SurfaceState.InAir, boat.physics.surfaceState);
            Assert.False(wake.surfaceParticleSystem.isPlaying);
            Assert.False(trail.trailRenderer.emitting);
            Assert.True(spray.surfaceRenderer.enabled);

            game.Do("wait 1000");
            Assert.Equal(SurfaceState.Grounded, boat.physics.surfaceState);
            Assert.True(wake.surfaceParticleSystem.isPlaying);
            Assert.True(trail.trailRenderer.emitting);
            Assert.False(spray.surfaceRenderer.enabled);
        }

        [Fact]
        public void Job04_GrabbingARemoteTakesItsBoatAndSteersIt()
        {
            using var game = new Game();
            var boat = game.Boat(1);
            // Another player grabbing and releasing remote 1 leaves boat 1 unowned by this player.
            game.Do("other 1 grab", "other 1 release");
            Assert.False(boat.view.AmOwner);

            // The first grab takes boat 1 and disables the player's own move and turn. The second
            // grab, made while a remote is already held, is refused with a message.
            var grabbed = game.Do("grab 1", "grab 2");
            Assert.Contains("ForceMoveAndTurnDisabled(True, True)", grabbed);
            Assert.Contains("Remote 2 can't be grabbed now", grabbed);
            Assert.True(boat.view.AmOwner);
            Assert.Equal(1, game.Race.myBoatIndex);

            // Left stick x steers, right stick y drives forward and the left trigger reverses; the
            // values arrive unchanged after one 20 ms wait.
            game.Do("stick left -0.5 0", "stick right 0 0.8", "trigger left 0.3", "wait 20");
            Assert.Equal((-0.5f, 0.8f, 0.3f), (boat.physics.inputState.steer, boat.physics.inputState.forward, boat.physics.inputState.reverse));

            // Releasing re-enables the player's movement, zeros all three inputs and sets
            // myBoatIndex back to -1.
            var released = game.Do("release", "wait 20");
            Assert.Contains("ForceMoveAndTurnDisabled(False, False)", released);
            Assert.Equal((0f, 0f, 0f), (boat.physics.inputState.steer, boat.physics.inputState.forward, boat.physics.inputState.reverse));
            Assert.Equal(-1, game.Race.myBoatIndex);

            // Respawning remote 1 prints the respawn position with two decimals.
            Assert.Contains("OnRCControllerRespawned((-0.15, 1.00, -2.50))", game.Do("respawn 1"));
        }

        [Fact]
        public void Job05_DebugButtonsSetEveryRemotesInputStyle()
        {
            using var game = new Game();
            // Each button applies its style to all remotes, and the check follows each press, so
            // every style is seen in turn.
            game.Do("debug Set RCControls Absolute");
            Assert.All(game.Feature.rcControllers, remote => Assert.Equal(RCControllerData.InputStyle.Absolute, remote.inputStyle));
            game.Do("debug Set RCControls OneHandRelative");
            Assert.All(game.Feature.rcControllers, remote => Assert.Equal(RCControllerData.InputStyle.OneHandRelative, remote.inputStyle));
            game.Do("debug Set RCControls TwoHandRelative");
            Assert.All(game.Feature.rcControllers, remote => Assert.Equal(RCControllerData.InputStyle.TwoHandRelative, remote.inputStyle));
        }

        [Fact]
        public void Job06_PickingAModeCountsDownResetsTheBoatsAndStartsTheMusic()
        {
            using var game = new Game();
            var body = game.Boat(0).physics.myRigidbody;
            // The boat is first driven away from its start so that the reset on picking a mode can
            // be seen.
            game.Do("grab 0", "stick right 0 1", "wait 2000", "stick right 0 0");
            Assert.True(body.position.z > 1f);

            var texts = new System.Collections.Generic.List<string>();
            var output = game.Do("click onering");
            // 160 steps of 20 ms cover 3.2 s, enough for the whole countdown. Only changes of the
            // countdown text are recorded, so texts ends up as the sequence of distinct values.
            for (var step = 0; step < 160; step++)
            {
                output += game.Do("wait 20");
                if (step == 1)
                {
                    // By the second step the boat is back at its start; positions are compared as
                    // printed text so float noise below two decimals cannot fail the check.
                    Assert.Equal(new Vector3(-3f, 0.5f, 0f).ToString(), body.position.ToString());
                }
                if (texts.LastOrDefault() != game.Menu.countdownText.text)
                {
                    texts.Add(game.Menu.countdownText.text);
                }
            }

            Assert.Equal(GameMode.OneRing, game.Race.gameMode);
            Assert.Equal(new[] { "3", "2", "1", "GO" }, texts);
            // There are as many beeps as countdown texts.
            Assert.Equal(4, Game.Count(output, "OnRaceCountdownBeep"));
            Assert.Contains("OnRaceStart", output);
            Assert.Contains("OnStartMusic(Remote 0)", output);
            Assert.Equal(RaceState.Running, game.Race.raceState);
        }

        [Fact]
        public void Job07_RaceCountsLapsThroughTheGatesInOrderAndFinishesWithAWinner()
        {
            using var game = new Game();
            Assert.Contains("Tracking.OnRaceStarted()", game.StartRace("race"));
            var show = Animator.StringToHash("Show");
            Assert.All(game.Feature.checkpointsNormalMode, gate => Assert.True(gate.animator.GetBool(show)));

            // Passing gate 1 first is out of order, so nextGate stays 0.
            var output = game.Do("gate 1 0");
            Assert.Equal(0, game.Boat(0).nextGate);
            // Each lap passes gates 0 to 3 in order and must raise lap by one.
            for (var lap = 0; lap < 3; lap++)
            {
                output += game.Do("gate 0 0", "gate 1 0", "gate 2 0", "gate 3 0");
                Assert.Equal(lap + 1, game.Boat(0).lap);
            }
            output += game.Do("wait 40");

            // The 12 ordered passes split into 3 finish-line passes and 9 other gates; the
            // out-of-order pass adds to neither count.
            Assert.Equal(9, Game.Count(output, "OnPassedGate(("));
            Assert.Equal(3, Game.Count(output, "OnPassedFinishline"));
            Assert.Contains("Tracking.OnPassedGate(2, 2)", output);
            Assert.Contains("Tracking.OnPassFinishLine(3)", output);
            Assert.Contains("Tracking.OnWonRace()", output);
            Assert.Equal(RaceState.Finished, game.Race.raceState);
            Assert.Equal(0, game.Race.winnerBoatIndex);
            Assert.All(game.Feature.checkpointsNormalMode, gate => Assert.False(gate.animator.GetBool(show)));

            // A guest waits for the host's answer and claims the win once.
            using var guest = new Game();
            guest.StartRace("race");
            // Another player grabbing while this one lets go hands control to that player, so this
            // Game finishes the race as a guest.
            output = guest.Do("other 1 grab", "release", "grab 0", "wait 20");
            for (var lap = 0; lap < 3; lap++)
            {
                output += guest.Do("gate 0 0", "gate 1 0", "gate 2 0", "gate 3 0");
            }
            Assert.Equal(1, Game.Count(output + guest.Do("wait 100"), "OnYouWonRace"));
        }

        [Fact]
        public void Job08_OneRingScoresEachRingSpawnsTheNextAndWinsAtThePoints()
        {
            using var game = new Game();
            game.StartRace("onering");

            // One ring gives 5 points and is hidden; no ring shows until the next one spawns,
            // which has happened by the 1000 ms wait.
            var output = game.Do("ring 0 0", "wait 20");
            Assert.Contains("OnYouGotRing(0, (0.00, 0.00, 5.00))", output);
            Assert.Equal(5, game.Boat(0).points);
            Assert.Empty(ShownRings(game));

            output = game.Do("wait 1000");
            Assert.Contains("OnRingSpawn", output);
            var next = Assert.Single(ShownRings(game));

            // A second ring brings the total to 10, which is enough to win under the default
            // settings, so the race ends with boat 0 as winner.
            game.Do($"ring {next} 0", "wait 20");
            Assert.Equal(10, game.Boat(0).points);
            Assert.Equal(RaceState.Finished, game.Race.raceState);
            Assert.Equal(0, game.Race.winnerBoatIndex);

            // Any ring, the last one too, can come next.
            using var endless = new Game();
            // A threshold of 1000 keeps the race running through all 60 takes, and each 1020 ms
            // wait is long enough for exactly one new ring to show.
            endless.Feature.settings.winAtNumOfPoints = 1000;
            endless.StartRace("onering");
            var spawned = new System.Collections.Generic.HashSet<int>();
            for (var take = 0; take < 60; take++)
            {
                var ring = Assert.Single(ShownRings(endless));
                spawned.Add(ring);
                endless.Do($"ring {ring} 0", "wait 1020");
            }
            // Ring 3, the highest index, must come up at least once, so the choice of the next
            // ring reaches the last one.
            Assert.Contains(3, spawned);
        }

        /// <summary>
        /// A ring counts as shown when its first active object is active in the hierarchy; only
        /// rings 0 to 3 are checked.
        /// </summary>
        internal static int[] ShownRings(Game game) =>
            Enumerable.Range(0, 4).Where(ring => game.Feature.checkpointsPointMode[ring].activeObjects[0].activeInHierarchy).ToArray();

        [Fact]
        public void Job09_ManyRingsShowsSeveralRingsAndFinishesWhenTheTimeRunsOut()
        {
            using var game = new Game();
            game.StartRace("manyrings");
            Assert.NotEmpty(ShownRings(game));
            // Many Rings starts at 30 and counts down in seconds: 20 after ten seconds, with the
            // race still running.
            Assert.Equal("30", game.Menu.timeLeftText.text);

            game.Do("wait 10000");
            Assert.Equal("20", game.Menu.timeLeftText.text);
            Assert.Equal(RaceState.Running, game.Race.raceState);

            // The boat with the most points wins, not the player who asks first.
            game.Boat(1).points = 5;
            // The extra 20.1 s takes the clock past the 30 s limit; boat 1 with 5 points beats
            // this player's boat 0, so the loss is tracked.
            var output = game.Do("wait 20100");
            Assert.Equal(RaceState.Finished, game.Race.raceState);
            Assert.Equal(1, game.Race.winnerBoatIndex);
            Assert.DoesNotContain("OnYouWonRace", output);
            Assert.Contains("Tracking.OnLostRace()", output);
        }

        [Fact]
        public void Job10_PlacesShowOverTheBoatsAndInTheMenuAndTheWinnerGetsParticles()
        {
            using var game = new Game();
            game.StartRace("race", remote: 2);
            // The boats start placed 1st to 4th by index, and holding remote 2 makes boat 2 this
            // player's boat, so the menu shows 3rd.
            Assert.Equal(new[] { "1st", "2nd", "3rd", "4th" }, Enumerable.Range(0, 4).Select(boat => game.Boat(boat).positionText.text));
            Assert.Equal("Place: 3rd", game.Menu.positionText.text);
            // Right after the start the place text is still growing, and it reaches full scale 1
            // within 500 ms.
            Assert.InRange(game.Boat(0).positionTextParent.transform.localScale.x, 0.1f, 0.9f);
            game.Do("wait 500");
            Assert.Equal(1f, game.Boat(0).positionTextParent.transform.localScale.x);

            // One gate passed puts boat 2 ahead of every other boat.
            game.Do("gate 0 2", "wait 20");
            Assert.Equal("1st", game.Boat(2).positionText.text);
            Assert.Equal("Place: 1st", game.Menu.positionText.text);

            for (var lap = 0; lap < 3; lap++)
            {
                game.Do("gate 0 2", "gate 1 2", "gate 2 2", "gate 3 2");
            }
            // 260 ms after boat 2's third lap, only the winner shows particles and the other place
            // texts are shrinking; 300 ms later they are hidden.
            game.Do("wait 260");
            Assert.True(game.Boat(2).winParticles.activeSelf);
            Assert.False(game.Boat(0).winParticles.activeSelf);
            Assert.InRange(game.Boat(0).positionTextParent.transform.localScale.x, 0.1f, 0.9f);

            game.Do("wait 300");
            Assert.False(game.Boat(0).positionTextParent.activeSelf);
        }

        [Fact]
        public void Job11_MenuShowsTheHostOrGuestViewTheRowsOfTheModeAndTheWinner()
        {
            using var game = new Game();
            Assert.False(game.Menu.menuRoot.activeSelf);
            // The menu stays hidden until a remote is grabbed, and the grabbing player sees the
            // host view.
            game.Do("grab 3", "wait 20");
            Assert.True(game.Menu.hostView.activeSelf);
            Assert.False(game.Menu.guestView.activeSelf);

            game.Do("click race", "wait 3100");
            Assert.True(game.Menu.inGameView.activeSelf);
            // In race mode only the laps and place rows show, while points and time left stay
            // hidden.
            Assert.Equal((true, true, false, false), (game.Menu.lapsRow.activeSelf, game.Menu.positionRow.activeSelf, game.Menu.pointsRow.activeSelf, game.Menu.timeLeftRow.activeSelf));
            Assert.Equal("Lap 1/3", game.Menu.lapsText.text);

            for (var lap = 0; lap < 3; lap++)
            {
                game.Do("gate 0 3", "gate 1 3", "gate 2 3", "gate 3 3");
            }
            // Boat 3 finishes the three laps, so the win view names it Yellow.
            game.Do("wait 40");
            Assert.True(game.Menu.winView.activeSelf);
            Assert.Equal("Yellow wins!", game.Menu.winText.text);

            game.Do("click next", "wait 20");
            Assert.True(game.Menu.hostView.activeSelf);

            // Another player grabbing while this one releases takes control. Regrabbing remote 0
            // then shows the guest view naming player 2, and the race button cannot be clicked
            // there.
            game.Do("other 1 grab", "release", "grab 0", "wait 20");
            Assert.True(game.Menu.guestView.activeSelf);
            Assert.Equal("Player 2 is picking the game mode", game.Menu.hostname.text);
            Assert.Contains("RaceButton is not shown", game.Do("click race"));
        }

        [Fact]
        public void Job12_WithNoRemoteHeldTheGameResetsAndTheRaceGoesToAPlayerStillHolding()
        {
            using var game = new Game();
            game.StartRace("race");
            // With every remote released, the race still runs at 19 s and is back to picking a
            // mode by 20.1 s, so the reset fires between the two.
            game.Do("release", "wait 19000");
            Assert.Equal(RaceState.Running, game.Race.raceState);
            game.Do("wait 1100");
            Assert.Equal(RaceState.PickGameMode, game.Race.raceState);

            // When the controlling player lets go while another still holds a remote, control
            // passes to actor 2 and no reset countdown starts.
            game.Do("grab 0", "other 1 grab", "release");
            Assert.Equal(2, game.Feature.photonView.ControllerActorNr);
            Assert.False(game.Race.isGameResetCountdownActive);
        }

        [Fact]
        public void Job13_EngineSoundsFollowTheDriversInputAndTheBoatsSpeed()
        {
            using var game = new Game();
            // After the drop the boat lands and reaches zero speed within 1.5 s, then counts as
            // standing still 2 s later.
            var output = game.Do("wait 1500");
            Assert.Contains("OnBoatLand(Boat 0, red", output);
            Assert.Contains("OnReachedZeroSpeed(Boat 0, red)", output);

            output = game.Do("wait 2000");
            Assert.Contains("OnHasStoodStillForXSeconds(Boat 0, red)", output);

            // A second of full throttle reaches max speed, and letting go ends the acceleration.
            output = game.Do("grab 0", "stick right 0 1", "wait 1000", "stick right 0 0", "wait 100");
            Assert.Contains("OnStartAcceleration(Boat 0, red", output);
            Assert.Contains("OnReachedMaxSpeed(Boat 0, red)", output);
            Assert.Contains("OnStopAcceleration(Boat 0, red", output);

            output = game.Do("stick right 0 -1", "wait 100", "stick right 0 0", "wait 100");
            Assert.Contains("OnStartReverseAcceleration(Boat 0, red", output);
            Assert.Contains("OnStopReverseAcceleration(Boat 0, red", output);

            output = game.Do("stick left 1 0", "wait 100", "stick left 0 0", "wait 100");
            Assert.Contains("OnStartSideAcceleration(Boat 0, red", output);
            Assert.Contains("OnStopSideAcceleration(Boat 0, red", output);
        }

        [Fact]
        public void Job14_BoatTouchesAndCollisionsRaiseImpacts()
        {
            using var game = new Game();
            // Bumping boat 0 into boat 1 raises a single impact for the pair, reported with boat
            // 1's repulsion object on both sides.
            var output = game.Do("bump 0 1");
            Assert.Equal(1, Game.Count(output, "OnBoatImpact"));
            Assert.Contains("OnBoatImpact(Boat 1 Repulsion, 0.00, Boat 1 Repulsion)", output);

            // A bump with only one boat named hits the pier.
            output = game.Do("bump 2");
            Assert.Contains("OnBoatImpact(Boat 2, 0.00, Pier)", output);
        }

        [Fact]
        public void Job15_NetworkSyncCarriesTheRaceAndTheBoatsToAnotherPlayersCopy()
        {
            using var owner = new Game();
            using var copy = new Game();
            // The copy hands the feature view and all four boat views to player 2, so it plays as
            // a non-owner that only receives state.
            var otherPlayer = new Player(2);
            copy.Feature.photonView.TransferOwnership(otherPlayer);
            for (var boat = 0; boat < 4; boat++)
            {
                copy.Boat(boat).view.TransferOwnership(otherPlayer);
            }

            owner.StartRace("onering");
            owner.Do("stick right 0 1", "ring 0 0", "wait 1100");
            // Two rounds of sync and step bring the copy's race, points, rings and engine audio up
            // to the owner's.
            Sync(owner, copy);
            copy.host.Step();
            Sync(owner, copy);
            copy.host.Step();

            Assert.Equal((RaceState.Running, GameMode.OneRing), (copy.Race.raceState, copy.Race.gameMode));
            Assert.Equal(owner.Race.raceEndMillisecondTimestamp, copy.Race.raceEndMillisecondTimestamp);
            Assert.Equal(5, copy.Boat(0).points);
            Assert.Equal(ShownRings(owner), ShownRings(copy));
            Assert.Equal(1f, copy.Feature.vehiclesEngineAudio[0].enginePowerForward);

            var copyBody = copy.Boat(0).physics.myRigidbody;
            var ownerBody = owner.Boat(0).physics.myRigidbody;
            // The copy's body is kinematic and moves only by received state. Nudged 0.5 off the
            // received position, one step pulls it back only part of the way, leaving it 0.1 to
            // 0.49 away.
            Assert.True(copyBody.isKinematic);
            var sent = ownerBody.position;
            copyBody.position = sent + new Vector3(0.5f, 0f, 0f);
            copy.host.Step();
            Assert.InRange((copyBody.position - sent).magnitude, 0.1f, 0.49f);

            // A 5 m jump on the owner puts the copy exactly on the new position in one step,
            // unlike the gradual pull for the small offset.
            ownerBody.position += new Vector3(0f, 0f, 5f);
            Sync(owner, copy);
            sent = ownerBody.position;
            copy.host.Step();
            Assert.Equal(sent.ToString(), copyBody.position.ToString());
        }

        /// <summary>
        /// What Photon does for each view: the owner's observed components write, the copy's read.
        /// </summary>
        static void Sync(Game owner, Game copy)
        {
            // Both games list their views in the same order: the feature proxy, then each boat's
            // proxy and rigidbody sync view. Zip therefore pairs each owner view with its
            // counterpart on the copy.
            IPunObservable[] Views(Game game) => new IPunObservable[] { game.Feature.observableProxy }
                .Concat(Enumerable.Range(0, 4).SelectMany(boat => new IPunObservable[] { game.Boat(boat).observableProxy, game.Boat(boat).rigidbodySyncView })).ToArray();

            var info = new PhotonMessageInfo(PhotonNetwork.ServerTimestamp);
            foreach (var (sent, received) in Views(owner).Zip(Views(copy)))
            {
                // A writing stream collects what the owner's view sends, and its contents seed a
                // reading stream for the copy, with the same message info for both.
                var stream = new PhotonStream(true, null);
                sent.OnPhotonSerializeView(stream, info);
                received.OnPhotonSerializeView(new PhotonStream(false, stream.ToArray()), info);
            }
        }

        [Fact]
        public void Job16_TheCameraEnteringAndLeavingTheAreaRaisesEnterAndExit()
        {
            using var game = new Game();
            Assert.Contains("OnPlayerEnterListeningArea()", game.Do("wait 100"));
            // Moving the camera to z 30 takes it out of the listening area, and moving it back to
            // z 0 brings it in again.
            Assert.Contains("OnPlayerExitListeningArea()", game.Do("camera 0 1.6 30", "wait 20"));
            Assert.Contains("OnPlayerEnterListeningArea()", game.Do("camera 0 1.6 0", "wait 20"));
        }

        [Fact]
        public void Job17_TheModelPitchesAndRollsWithTheBoatsSpeed()
        {
            using var game = new Game();
            var body = game.Boat(0).physics.myRigidbody;
            var model = game.Boat(0).boatRenderer.transform;
            game.Do("wait 2000");
            // Once the boat has settled, it is given 2.5 forward and 1 sideways for a single step.
            body.velocity = new Vector3(1f, 0f, 2.5f);
            game.host.Step();

            var tilt = model.localRotation.eulerAngles;
            // Pitch grows with forward speed, 8 degrees at 5, so 2.5 gives 4. Roll grows with
            // sideways speed, 8 degrees at 2, so 1 gives 4.
            Assert.Equal(8f * 2.5f / 5f, tilt.x, 2);
            Assert.Equal(8f * 1f / 2f, tilt.z, 2);
        }

        [Fact]
        public void Job18_TheBlobShadowLiesOnTheGroundUnderTheBoatAndHidesWhenClose()
        {
            using var game = new Game();
            var shadow = game.host.scene.objects.First(item => item.name == "BlobShadow").GetComponent<VehicleBlobShadow>();
            var body = game.Boat(0).physics.myRigidbody;
            game.Do("wait 2000");
            // The shadow lies at height -0.9, under the boat's x and z.
            Assert.Equal(new Vector3(body.position.x, -0.9f, body.position.z).ToString(), shadow.transform.position.ToString());
            Assert.True(shadow.myRenderer.enabled);

            // Lowering the boat to -0.6, only 0.3 above the shadow, hides the shadow after one
            // step.
            body.position = new Vector3(body.position.x, -0.6f, body.position.z);
            game.host.Step();
            Assert.False(shadow.myRenderer.enabled);
        }

        [Fact]
        public void Job19_ThePlaceTextTurnsToTheCamera()
        {
            using var game = new Game();
            game.StartRace("race");
            game.Do("camera 5 3 -4", "wait 20");
            var text = game.Boat(1).positionTextParent.transform;
            // With the camera at (5, 3, -4), the place text's forward must be the unit vector from
            // the text toward the camera.
            Assert.Equal((new Vector3(5f, 3f, -4f) - text.position).normalized.ToString(), text.forward.ToString());
        }

        [Fact]
        public void Job20_HoveringAModeShowsItsDescription()
        {
            using var game = new Game();
            game.Do("grab 0", "wait 20", "hover onering");
            var description = game.Menu.raceOneRingModeButton.GetComponent<RaceModeComponent>().desctiptionTextbox;
            // Hovering the One Ring button fills that button's own description box.
            Assert.StartsWith("One ring at a time", description.text);
        }
    }
}
