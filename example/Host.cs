/*
 * Drives the example from text commands: it builds a scene, runs the engine's callbacks on a
 * simulated fixed-step clock, and turns each command into the input, grab, UI or trigger event a
 * player would cause. The constructor resets the static clock, held keys and VR device values and
 * builds the scene. It then sends OnValidate and Awake and, outside the tester harness, creates
 * GameApp, registers both players and starts RCBoatFeature before sending Start. Step advances one
 * fixed step, and Do hands the words of a line to Run, turning any FormatException into a "can't
 * read" line. Dispose ends the feature before destroying the scene.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Bowser.Core;
using Bowser.Interactables.States.UnityUI;
using Fidelity.Localization;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

namespace Bowser.RCVehicle.Example
{
    /// <summary>
    /// Does the hosts' part around the feature: the engine loop on the simulated clock, and the game
    /// app's interaction system, VR input, keyboard and UI, one action per line.
    /// </summary>
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// Receives status lines and error lines; GameApp is given the same writer for its event
        /// lines.
        /// </summary>
        readonly TextWriter output;

        public readonly Scene scene;
        public readonly GameApp app;
        public readonly RCBoatFeature feature;
        /// <summary>
        /// The second player, actor number 2; the "other" command grabs and takes over boats in
        /// this player's name.
        /// </summary>
        public readonly Player otherPlayer = new Player(2);

        /// <summary>
        /// The order matters. Static state is reset before the scene exists, Awake runs before the
        /// feature is built from the scene's components, and the feature's Start comes before the
        /// scene's Start message.
        /// </summary>
        public Host(TextWriter output, bool tester = false)
        {
            this.output = output;
            // Time, held keys and device values are static, so without this reset a new Host would
            // inherit the previous host's clock and input.
            Time.time = 0f;
            Input.heldKeys.Clear();
            foreach (var hand in new[] { RGXR_Device.Left, RGXR_Device.Right })
            {
                BowserXR.SetDeviceVector2(hand, RGXR_Vector2.Thumbstick, new Vector2(0f, 0f));
                BowserXR.SetDeviceFloat(hand, RGXR_Float.IndexTrigger, 0f);
            }

            scene = tester ? Scene.Tester() : Scene.Default();
            scene.Send("OnValidate");
            scene.Send("Awake");
            // In the tester scene app and feature stay null, and Step and Dispose skip them
            // through null checks.
            if (!tester)
            {
                app = new GameApp(output);
                app.players.AddPlayer(PhotonNetwork.LocalPlayer.ActorNumber, scene.player.PlayerData);
                app.players.AddPlayer(otherPlayer.ActorNumber, new PlayerData { playerName = "Player 2" });
                // The same GameApp is passed for each hook interface it implements; only the
                // player manager and debug menu are separate objects.
                feature = new RCBoatFeature(scene.feature, app, app, app.players, app, app, app, app, app.debugMenu).Start();
            }
            scene.Send("Start");
        }

        /// <summary>
        /// One engine frame of fixedDeltaTime: FixedUpdate, physics, Update.
        /// </summary>
        public void Step()
        {
            Time.time += Time.fixedDeltaTime;
            scene.Send("FixedUpdate");
            feature?.FixedTick();
            Physics.Simulate(Time.fixedDeltaTime);
            scene.Send("Update");
            feature?.Tick();
        }

        /// <summary>
        /// Runs one host action; a line that can't be read prints one line saying so.
        /// </summary>
        public void Do(string line)
        {
            // Only spaces separate words, and runs of spaces count as one.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }

            try
            {
                Run(words);
            }
            catch (FormatException)
            {
                output.WriteLine($"can't read \"{line}\"");
            }
        }

        void Run(string[] words)
        {
            // A missing word throws FormatException, so a command with too few arguments prints
            // "can't read" instead of failing.
            string Word(int index) => index < words.Length ? words[index] : throw new FormatException();
            // Parsed with the invariant culture, so "0.5" reads the same on every locale.
            float Number(int index) => float.Parse(Word(index), CultureInfo.InvariantCulture);
            // Accepts only an integer in [0, count): with four boats "3" is read, while "4" or
            // "-1" throws FormatException.
            int Index(int index, int count) => int.TryParse(Word(index), out var value) && value >= 0 && value < count ? value : throw new FormatException();
            // Only the exact lower-case words "left" and "right" are accepted.
            RGXR_Device Hand(int index) => Word(index) == "left" ? RGXR_Device.Left : Word(index) == "right" ? RGXR_Device.Right : throw new FormatException();

            UIButton Button(int index)
            {
                var menu = scene.feature.menuData;
                return Word(index) switch
                {
                    "race" => menu.raceNoramlModeButton,
                    "onering" => menu.raceOneRingModeButton,
                    "manyrings" => menu.raceManyRingsModeButton,
                    "next" => menu.winNextButton,
                    _ => throw new FormatException()
                };
            }

            // Null in the tester scene. Every case guarded by controllers != null then fails to
            // match and falls to default, so only keys, wait, status, stick and trigger work
            // there.
            var controllers = scene.feature?.rcControllers;
            switch (Word(0))
            {
                // Replaces the whole held set, so "keys" alone releases every key. If a name
                // doesn't parse, the names before it stay held.
                case "keys":
                    Input.heldKeys.Clear();
                    foreach (var key in words.Skip(1))
                    {
                        // Names are matched without case. A name that isn't a KeyCode is tried
                        // again with "Arrow" appended, so "left" gives LeftArrow.
                        Input.heldKeys.Add(Enum.TryParse(key, true, out KeyCode code) || Enum.TryParse(key + "Arrow", true, out code) ? code : throw new FormatException());
                    }
                    break;
                case "wait":
                    // Converts milliseconds to whole steps, rounding up. If fixedDeltaTime were
                    // 0.02, "wait 110" gives 5.5 and runs 6 steps, while "wait 100" gives 5 up to
                    // float error; subtracting 0.001 keeps that at 5 steps instead of 6. Zero or
                    // negative waits run no steps.
                    for (var steps = Mathf.CeilToInt(Number(1) / 1000f / Time.fixedDeltaTime - 0.001f); steps > 0; steps--)
                    {
                        Step();
                    }
                    break;
                case "status":
                    PrintStatus();
                    break;
                // "grab i" and "grab i both" grab with both hands and report the right hand. "grab
                // i left" or "grab i right" grabs with that hand only.
                case "grab" when controllers != null:
                    var grabbable = app.grabbables[Index(1, app.grabbables.Count)];
                    var bothHands = words.Length == 2 || Word(2) == "both";
                    var hand = bothHands ? RGXR_Device.Right : Hand(2);
                    // Mirrors a player who can't take a disabled or held grabbable: the refusal is
                    // printed and nothing changes.
                    if (!grabbable.localGrabbingEnabled || grabbable.IsGrabbed)
                    {
                        output.WriteLine($"{grabbable.name} can't be grabbed now");
                        break;
                    }
                    grabbable.BeginLocalGrab(scene.player, hand, bothHands);
                    break;
                case "release" when controllers != null:
                    // Lets go of the first locally held grabbable, passing Vector3.zero; if
                    // nothing is held, nothing happens.
                    app.grabbables.FirstOrDefault(held => held.IsLocallyGrabbed)?.EndLocalGrab(Vector3.zero);
                    break;
                case "other" when controllers != null:
                    // "other i grab" gives boat i's remote to the second player, and "other i
                    // release" clears that grab.
                    var controller = controllers[Index(1, controllers.Length)];
                    // Any word other than grab or release throws FormatException.
                    var grab = Word(2) == "grab" || (Word(2) == "release" ? false : throw new FormatException());
                    controller.grabbableData.SetRemoteGrab(grab ? otherPlayer : null);
                    if (grab)
                    {
                        // The other player's client takes the boat over, as the feature does there.
                        controller.vehicle.view.TransferOwnership(otherPlayer);
                    }
                    break;
                case "respawn" when controllers != null:
                    app.grabbables[Index(1, app.grabbables.Count)].respawnGrabbable.Respawn();
                    break;
                case "stick":
                    // "stick hand x y" sets that hand's thumbstick. The values are stored as
                    // given, and they stay in place until changed.
                    BowserXR.SetDeviceVector2(Hand(1), RGXR_Vector2.Thumbstick, new Vector2(Number(2), Number(3)));
                    break;
                case "trigger":
                    BowserXR.SetDeviceFloat(Hand(1), RGXR_Float.IndexTrigger, Number(2));
                    break;
                case "click" when controllers != null:
                    // A button whose object isn't active in the hierarchy can't be pressed, as a
                    // hidden button can't be clicked in the game.
                    var button = Button(1);
                    if (button.gameObject.activeInHierarchy)
                    {
                        button.onClick.Invoke();
                    }
                    else
                    {
                        output.WriteLine($"{button.name} is not shown");
                    }
                    break;
                case "hover" when controllers != null:
                    Button(1).gameObject.SendMessage("OnHoverChangeText");
                    break;
                // "gate" uses the normal-mode checkpoints and "ring" the point-mode ones. The
                // first index picks the checkpoint, the second the boat.
                case "gate" or "ring" when controllers != null:
                    var checkpoints = Word(0) == "gate" ? scene.feature.checkpointsNormalMode : scene.feature.checkpointsPointMode;
                    Enter(checkpoints[Index(1, checkpoints.Length)].gameObject, controllers[Index(2, controllers.Length)].vehicle);
                    break;
                case "bump" when controllers != null:
                    var boat = controllers[Index(1, controllers.Length)].vehicle;
                    // With two boats, each repulsion trigger is told of the other's collider, but
                    // only while both colliders are enabled. With one boat, the pier collision is
                    // sent as both enter and stay, but only while its rigidbody detects
                    // collisions.
                    if (words.Length > 2)
                    {
                        var other = controllers[Index(2, controllers.Length)].vehicle;
                        if (boat.repulsionCollider.collider.enabled && other.repulsionCollider.collider.enabled)
                        {
                            boat.repulsionCollider.gameObject.SendMessage("OnTriggerEnter", other.repulsionCollider.collider);
                            other.repulsionCollider.gameObject.SendMessage("OnTriggerEnter", boat.repulsionCollider.collider);
                        }
                    }
                    else if (boat.physics.myRigidbody.detectCollisions)
                    {
                        var collision = new Collision(scene.pier);
                        boat.gameObject.SendMessage("OnCollisionEnter", collision);
                        boat.gameObject.SendMessage("OnCollisionStay", collision);
                    }
                    break;
                case "debug" when controllers != null:
                    // The rest of the line, joined by single spaces, must equal a button's label
                    // exactly; the first such button's action runs.
                    var label = string.Join(" ", words.Skip(1));
                    var debugButton = app.debugMenu.buttons.FirstOrDefault(candidate => candidate.label == label);
                    (debugButton.action ?? throw new FormatException())();
                    break;
                case "camera" when controllers != null:
                    // Moves the headset that each boat's position text turns toward.
                    scene.player.PlayerData.headset.position = new Vector3(Number(1), Number(2), Number(3));
                    break;
                default:
                    throw new FormatException();
            }
        }

        /// <summary>
        /// The boat's hull enters a checkpoint's trigger; the engine reports it only while the trigger
        /// is there and enabled.
        /// </summary>
        void Enter(GameObject checkpoint, RCVehicleData boat)
        {
            // Uses the boat object's own Collider, which is the hull box; the repulsion trigger
            // sits on a child object and isn't picked up.
            if (checkpoint.activeInHierarchy && checkpoint.GetComponent<Collider>().enabled)
            {
                checkpoint.SendMessage("OnTriggerEnter", boat.GetComponent<Collider>());
            }
        }

        /// <summary>
        /// In the tester harness only the boat line is printed. Otherwise the first line gives race
        /// state, mode, owner and countdowns, followed by the visible menu views and texts, the
        /// shown checkpoints and one line per boat.
        /// </summary>
        void PrintStatus()
        {
            if (feature == null)
            {
                PrintBoat(scene.tester.vehicleData, "boat");
                return;
            }

            var data = scene.feature;
            var race = data.raceInfo;
            var now = PhotonNetwork.ServerTimestamp;
            // Timestamps are shown in milliseconds from the server's current timestamp, so a
            // negative value has already passed. The reset countdown is shown in seconds of the
            // simulated clock.
            output.WriteLine($"race: {race.raceState} mode: {race.gameMode} host: {data.photonView.Owner.ActorNumber} start in: {race.raceStartMillisecondTimestamp - now} ms end in: {race.raceEndMillisecondTimestamp - now} ms reset: {(race.isGameResetCountdownActive ? $"in {race.gameResetAtTime - Time.time:F2} s" : "off")}");

            var menu = data.menuData.menuRoot;
            // GetComponentsInChildren with false returns only active objects and includes the root
            // itself. Keeping direct children leaves the view names, such as HostView or WinView.
            var views = menu.activeInHierarchy ? menu.transform.GetComponentsInChildren<Transform>(false).Where(view => view.parent == menu.transform).Select(view => view.name) : new[] { "hidden" };
            output.WriteLine($"menu: {string.Join(", ", views)}");
            foreach (var text in menu.transform.GetComponentsInChildren<TMP_Text>(false))
            {
                output.WriteLine($"  {text.name}: {text.text}");
            }
            foreach (var text in menu.transform.GetComponentsInChildren<LocalizedText>(false))
            {
                output.WriteLine($"  {text.name}: {text.text}");
            }

            // A checkpoint counts as shown when its first active object is active in the
            // hierarchy.
            var shown = data.checkpointsNormalMode.Concat(data.checkpointsPointMode).Where(checkpoint => checkpoint.activeObjects[0].activeInHierarchy);
            output.WriteLine($"shown: {string.Join(", ", shown.Select(checkpoint => checkpoint.name))}");
            foreach (var controller in data.rcControllers)
            {
                var boat = controller.vehicle;
                // The place text shows "-" while the position text is hidden, and "disabled" is
                // added when the boat material's _Disabled value is 1.
                PrintBoat(boat.physics, $"{boat.name}: lap {boat.lap} gate {boat.nextGate} points {boat.points} place {(boat.positionTextParent.activeSelf ? boat.positionText.text : "-")}"
                    + $" {(controller.grabbableData.IsLocallyGrabbed ? "held by you" : controller.grabbableData.IsGrabbed ? "held by another" : "not held")}"
                    + (boat.boatRenderer.material.GetInt("_Disabled") == 1 ? " disabled" : ""));
            }
        }

        void PrintBoat(RCVehiclePhysicsData boat, string label)
        {
            var body = boat.myRigidbody;
            // Speed is the magnitude of the rigidbody's velocity, printed with two decimals.
            output.WriteLine($"{label} position {body.position} speed {body.velocity.magnitude:F2} {boat.surfaceState}");
        }

        public void Dispose()
        {
            // The feature ends first, while the scene objects it uses still exist.
            feature?.End();
            scene.Dispose();
        }
    }
}
