/*
 * Builds in code the objects the boat feature and the tester use. Every object goes through Make,
 * which records it in objects, and Host relies on that list to send engine messages and to destroy
 * everything on Dispose. Default builds the feature root with its network components and settings,
 * the lake bed, the pier, a listening area, the local player with a headset camera, the menu, one
 * boat and remote per entry in Colors, and the gates and rings. Tester builds a single boat driven
 * by StandaloneRCVehicleTester. MakeBoat and MakeSurfaceEffects are shared by both scenes.
 */
using System;
using System.Collections.Generic;
using Bowser.Core;
using Bowser.Interactables.States.UnityUI;
using Bowser.Repulsion;
using Fidelity.Localization;
using Photon.Pun;
using TMPro;
using UnityEngine;

namespace Bowser.RCVehicle.Example
{
    /// <summary>
    /// The scenes, built in code as a Unity scene would hold them: the default scene with four boats,
    /// their remotes, the race gates, the rings and the menu, or the keyboard harness with one boat.
    /// </summary>
    public sealed class Scene : IDisposable
    {
        /// <summary>
        /// The lake bed is put on this layer, and each blob shadow's layer mask is 1 &lt;&lt; 8 =
        /// 256, matching only it.
        /// </summary>
        public const int GroundLayer = 8;
        /// <summary>
        /// The count sets how many boats and remotes the default scene has. Each name also gives
        /// the boat's audio identifier in lower case and its color string id.
        /// </summary>
        public static readonly string[] Colors = { "Red", "Blue", "Green", "Yellow" };

        /// <summary>
        /// Every object in the order made; the host sends the engine's messages to each.
        /// </summary>
        public readonly List<GameObject> objects = new List<GameObject>();

        /// <summary>
        /// Set only by Default; Tester leaves feature, player and pier null and sets tester
        /// instead.
        /// </summary>
        public RCBoatFeatureData feature;
        public LocalPlayer player;
        public Collider pier;
        public StandaloneRCVehicleTester tester;

        public static Scene Default()
        {
            var scene = new Scene();
            var root = scene.Make("RCBoats", null, Vector3.zero);
            // The feature's components are added on the root object, so they receive the messages
            // Send gives that object.
            var feature = scene.feature = root.AddComponent<RCBoatFeatureData>();
            feature.photonView = root.AddComponent<PhotonView>();
            feature.observableProxy = root.AddComponent<PhotonObservableProxy>();
            feature.networkOwnedObject = root.AddComponent<NetworkOwnedObject>();

            // Scaling up and down each take 0.5 seconds along a straight 0-to-1 curve.
            var settings = feature.settings = ScriptableObject.CreateInstance<RCGameModeSettings>();
            settings.scaleUpCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            settings.scaleUpTime = 0.5f;
            settings.scaleDownCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            settings.scaleDownTime = 0.5f;

            // The lake bed is a 40 by 0.2 by 40 box one unit below the root.
            var lakeBed = scene.Add<BoxCollider>("LakeBed", root.transform, new Vector3(0f, -1f, 0f));
            lakeBed.size = new Vector3(40f, 0.2f, 40f);
            lakeBed.gameObject.layer = GroundLayer;
            // Host's one-boat bump command sends a collision with this collider.
            scene.pier = scene.Add<BoxCollider>("Pier", root.transform, new Vector3(0f, 0f, -2f));

            // A 30 by 10 by 30 trigger around the root, handed to the listener area component.
            var area = scene.Add<BoxCollider>("ListeningArea", root.transform, Vector3.zero);
            area.size = new Vector3(30f, 10f, 30f);
            area.isTrigger = true;
            feature.listenerArea = area.gameObject.AddComponent<RCAudioListenerArea>();
            feature.listenerArea.listeningArea = area;

            scene.player = scene.Add<LocalPlayer>("LocalPlayer", null, Vector3.zero);
            scene.player.PlayerData.playerName = "Player 1";
            // Tagged MainCamera, 1.6 up and 4 back from the player; it becomes the player's
            // headset, which position texts turn toward and Host's camera command moves.
            var headset = scene.Add<Camera>("Headset", scene.player.transform, new Vector3(0f, 1.6f, -4f));
            headset.gameObject.tag = "MainCamera";
            scene.player.PlayerData.headset = headset.transform;

            feature.menuData = scene.MakeMenu(root.transform);

            // Boats and remotes are grouped under their own parent objects, with the remotes group
            // placed at (0, 1, -2.5).
            var boats = scene.Make("Boats", root.transform, Vector3.zero);
            var remotes = scene.Make("Remotes", root.transform, new Vector3(0f, 1f, -2.5f));
            // Sized from Colors, so index i of rcControllers is boat i's remote, and Host's boat
            // indices refer to this array.
            feature.rcControllers = new RCControllerData[Colors.Length];
            feature.vehiclesEngineAudio = new List<RCVehicleEngineAudioData>();
            for (var i = 0; i < Colors.Length; i++)
            {
                // Boats sit at x = 2i - 3, that is -3, -1, 1 and 3, half a unit up.
                var vehicle = scene.MakeBoat($"Boat {i}", boats.transform, new Vector3(2f * i - 3f, 0.5f, 0f));
                vehicle.surfaceStateEffects = scene.MakeSurfaceEffects(vehicle.transform);
                vehicle.positionText = scene.Add<TextMeshPro>("PositionText", vehicle.transform, new Vector3(0f, 0.8f, 0f));
                vehicle.positionTextParent = vehicle.positionText.gameObject;
                vehicle.positionTextParent.AddComponent<TransformLookAt>().target = headset.transform;
                vehicle.winParticles = scene.Add<ParticleSystem>("WinParticles", vehicle.transform, Vector3.zero).gameObject;

                var engineAudio = vehicle.gameObject.AddComponent<RCVehicleEngineAudioData>();
                engineAudio.vehicleTransform = vehicle.transform;
                // The engine audio shares the boat's proxy, ownership and physics components
                // instead of getting its own.
                engineAudio.photonObservableProxy = vehicle.observableProxy;
                engineAudio.networkOwnedObject = vehicle.networkOwnedObject;
                engineAudio.physicsData = vehicle.physics;
                engineAudio.audioIdentifier = Colors[i].ToLowerInvariant();
                feature.vehiclesEngineAudio.Add(engineAudio);

                // Remotes sit 0.3 apart at x = -0.45, -0.15, 0.15 and 0.45 inside the Remotes
                // group.
                var remote = scene.Add<RCControllerData>($"Remote {i}", remotes.transform, new Vector3(0.3f * i - 0.45f, 0f, 0f));
                remote.vehicle = vehicle;
                // Each remote gets its own PhotonView for grabbing, separate from the boat's view.
                remote.grabbableData = remote.gameObject.AddComponent<GrabbableData>();
                remote.grabbableData.photonView = remote.gameObject.AddComponent<PhotonView>();
                feature.rcControllers[i] = remote;
                // Boat 0 gets "Bowser/RCBoat/Colors/Red", boat 1 "Bowser/RCBoat/Colors/Blue", and
                // so on.
                feature.menuData.playerColorStringIds[i] = $"Bowser/RCBoat/Colors/{Colors[i]}";
            }

            // Gates give 0 points and are placed on an 8-unit circle; rings give 5 points and are
            // placed on a 5-unit circle.
            feature.checkpointsNormalMode = scene.MakeCheckpoints("Gate", root.transform, 0);
            feature.checkpointsPointMode = scene.MakeCheckpoints("Ring", root.transform, 5);
            return scene;
        }

        /// <summary>
        /// The keyboard harness: one boat, driven by StandaloneRCVehicleTester.
        /// </summary>
        public static Scene Tester()
        {
            // Only the boat and its effects are made, so Host's feature-only commands don't match
            // in this scene.
            var scene = new Scene();
            var vehicle = scene.MakeBoat("Boat", null, new Vector3(0f, 0.5f, 0f));
            scene.tester = vehicle.gameObject.AddComponent<StandaloneRCVehicleTester>();
            scene.tester.vehicleData = vehicle.physics;
            scene.tester.vehicleSurfaceComponents = scene.MakeSurfaceEffects(vehicle.transform);
            return scene;
        }

        /// <summary>
        /// A boat as the boat prefab holds it: body, hull, physics, network views, model tilt, repulsion
        /// trigger and blob shadow.
        /// </summary>
        RCVehicleData MakeBoat(string name, Transform parent, Vector3 localPosition)
        {
            var vehicle = Add<RCVehicleData>(name, parent, localPosition);
            var boat = vehicle.gameObject;
            // This one rigidbody is shared by the physics, sync view, model, repulsion and shadow
            // components.
            var body = boat.AddComponent<Rigidbody>();
            // The hull, 0.4 by 0.3 by 0.8; Host passes this collider when a boat enters a
            // checkpoint.
            boat.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.3f, 0.8f);
            vehicle.view = boat.AddComponent<PhotonView>();
            vehicle.networkOwnedObject = boat.AddComponent<NetworkOwnedObject>();
            vehicle.observableProxy = boat.AddComponent<PhotonObservableProxy>();

            var physics = vehicle.physics = boat.AddComponent<RCVehiclePhysicsData>();
            physics.myRigidbody = body;
            physics.enableBuoyancy = true;
            physics.enableCustomGravity = true;
            physics.customGravity = new Vector3(0f, 0.2f, 0f);
            physics.enableStayUpright = true;
            physics.turnSpeed = 2f;
            // On the ground the boat gets high velocity and angular drag but low lateral drag; in
            // the air both drags are 1.
            physics.groundDrag = new RCVehiclePhysicsData.DragData { velocityDrag = 25f, lateralVelocityDrag = 0.5f, angularDrag = 25f };
            physics.airDrag = new RCVehiclePhysicsData.DragData { velocityDrag = 1f, angularDrag = 1f };

            vehicle.rigidbodySyncView = boat.AddComponent<RCVehicleRigidbodySyncView>();
            vehicle.rigidbodySyncView.myRigidbody = body;
            vehicle.rigidbodySyncView.view = vehicle.view;

            var model = boat.AddComponent<RCVehicleModelData>();
            // A child renderer; Host's status reads its material's _Disabled value.
            vehicle.boatRenderer = Add<Renderer>("Model", vehicle.transform, Vector3.zero);
            model.modelTransform = vehicle.boatRenderer.transform;
            model.myRigidbody = body;
            model.pitchInputSpeed = new FloatRange(0f, 5f);
            model.rollInputSpeed = new FloatRange(0f, 2f);

            // The repulsion trigger sits on a child named after the boat. At 1 by 0.5 by 1.2 it is
            // larger than the hull, and Host's two-boat bump checks that it is enabled.
            var repulsion = vehicle.repulsionCollider = Add<RepulsionColliderData>(name + " Repulsion", vehicle.transform, Vector3.zero);
            repulsion.rigidbody = body;
            var repulsionCollider = repulsion.gameObject.AddComponent<BoxCollider>();
            repulsionCollider.size = new Vector3(1f, 0.5f, 1.2f);
            repulsionCollider.isTrigger = true;
            repulsion.collider = repulsionCollider;

            var shadow = Add<VehicleBlobShadow>("BlobShadow", vehicle.transform, Vector3.zero);
            shadow.myRigidbody = body;
            shadow.myRenderer = shadow.gameObject.AddComponent<Renderer>();
            shadow.layerMask = new LayerMask { value = 1 << GroundLayer };
            return vehicle;
        }

        /// <summary>
        /// Wake particles and a trail on the water, spray shown in the air.
        /// </summary>
        SurfaceStateComponent[] MakeSurfaceEffects(Transform boat)
        {
            var wake = Add<SurfaceStateParticleSystem>("Wake", boat, Vector3.zero);
            wake.surfaceParticleSystem = wake.gameObject.AddComponent<ParticleSystem>();
            // The wake starts playing at once, while the spray renderer starts disabled and
            // belongs to the InAir surface state.
            wake.surfaceParticleSystem.Play();
            var trail = Add<SurfaceStateTrailRenderer>("Trail", boat, Vector3.zero);
            trail.trailRenderer = trail.gameObject.AddComponent<TrailRenderer>();
            trail.clearOnEnable = true;
            var spray = Add<SurfaceStateRendererToggle>("Spray", boat, Vector3.zero);
            spray.surfaceState = RCVehiclePhysicsData.SurfaceState.InAir;
            spray.surfaceRenderer = spray.gameObject.AddComponent<Renderer>();
            spray.surfaceRenderer.enabled = false;
            return new SurfaceStateComponent[] { wake, trail, spray };
        }

        /// <summary>
        /// Four checkpoints on a loop around the lake, each a trigger with its animator and the objects
        /// shown while it is active, inactive or cleared.
        /// </summary>
        CheckpointData[] MakeCheckpoints(string name, Transform parent, int points)
        {
            var group = Make(name + "s", parent, Vector3.zero);
            var checkpoints = new CheckpointData[4];
            for (var i = 0; i < checkpoints.Length; i++)
            {
                // Gates, with zero points, use radius 8; any other point value uses radius 5.
                var radius = points == 0 ? 8f : 5f;
                // Steps of 90 degrees: on radius 8 the checkpoints land near (0, 0, 8), (8, 0, 0),
                // (0, 0, -8) and (-8, 0, 0).
                var angle = i * Mathf.Deg2Rad * 90f;
                var checkpoint = checkpoints[i] = Add<CheckpointData>($"{name} {i}", group.transform, new Vector3(radius * Mathf.Sin(angle), 0f, radius * Mathf.Cos(angle)));
                checkpoint.numOfPoints = points;
                checkpoint.animator = checkpoint.gameObject.AddComponent<Animator>();
                var trigger = checkpoint.gameObject.AddComponent<BoxCollider>();
                // Each trigger is 3 by 2 by 3, large enough for the boat's 0.4 by 0.8 hull to pass
                // inside it.
                trigger.size = new Vector3(3f, 2f, 3f);
                trigger.isTrigger = true;
                checkpoint.colliderProxy = checkpoint.gameObject.AddComponent<ColliderProxy>();
                // Host treats a checkpoint as shown when this first active object is active.
                checkpoint.activeObjects = new[] { Make("Active", checkpoint.transform, Vector3.zero) };
                checkpoint.inactiveObjects = new[] { Make("Inactive", checkpoint.transform, Vector3.zero) };
                checkpoint.clearedObjects = new[] { Make("Cleared", checkpoint.transform, Vector3.zero) };
            }
            return checkpoints;
        }

        /// <summary>
        /// Builds five views as direct children of MenuRoot: HostView, GuestView, CountdownView,
        /// WinView and InGameView. Host's status line lists these view names.
        /// </summary>
        RCMenuData MakeMenu(Transform parent)
        {
            var menu = Add<RCMenuData>("Menu", parent, new Vector3(0f, 1.2f, -3f));
            var root = menu.menuRoot = Make("MenuRoot", menu.transform, Vector3.zero);

            menu.hostView = Make("HostView", root.transform, Vector3.zero);
            // One description text is shared by all three mode buttons.
            var description = Add<LocalizedText>("Description", menu.hostView.transform, Vector3.zero);
            menu.raceNoramlModeButton = MakeModeButton("RaceButton", menu.hostView.transform, "Bowser/RCBoat/Modes/Race", description);
            menu.raceOneRingModeButton = MakeModeButton("OneRingButton", menu.hostView.transform, "Bowser/RCBoat/Modes/OneRing", description);
            menu.raceManyRingsModeButton = MakeModeButton("ManyRingsButton", menu.hostView.transform, "Bowser/RCBoat/Modes/ManyRings", description);

            menu.guestView = Make("GuestView", root.transform, Vector3.zero);
            menu.hostname = Add<LocalizedText>("HostName", menu.guestView.transform, Vector3.zero);
            menu.hostname.stringId = "Bowser/RCBoat/HostPicksMode";

            menu.countdownView = Make("CountdownView", root.transform, Vector3.zero);
            // The countdown and win texts use TextMeshProUGUI, which Host's status picks up as
            // TMP_Text.
            menu.countdownText = Add<TextMeshProUGUI>("CountdownText", menu.countdownView.transform, Vector3.zero);

            menu.winView = Make("WinView", root.transform, Vector3.zero);
            menu.winText = Add<TextMeshProUGUI>("WinText", menu.winView.transform, Vector3.zero);
            menu.winNextButton = Add<UIButton>("NextButton", menu.winView.transform, Vector3.zero);

            menu.inGameView = Make("InGameView", root.transform, Vector3.zero);
            // Each in-game value gets a row object, returned through the out parameter, with its
            // text inside it.
            menu.timeLeftText = MakeRow("TimeLeft", menu.inGameView.transform, out menu.timeLeftRow);
            menu.lapsText = MakeRow("Laps", menu.inGameView.transform, out menu.lapsRow);
            menu.pointsText = MakeRow("Points", menu.inGameView.transform, out menu.pointsRow);
            menu.positionText = MakeRow("Position", menu.inGameView.transform, out menu.positionRow);

            // The menu stays hidden until the local player takes a remote.
            root.SetActive(false);
            return menu;
        }

        UIButton MakeModeButton(string name, Transform parent, string descriptionID, LocalizedText description)
        {
            var button = Add<UIButton>(name, parent, Vector3.zero);
            // The mode component holds the button's description id and the shared description
            // textbox.
            var mode = button.gameObject.AddComponent<RaceModeComponent>();
            mode.descriptionID = descriptionID;
            mode.desctiptionTextbox = description;
            return button;
        }

        TextMeshProUGUI MakeRow(string name, Transform parent, out GameObject row)
        {
            // Rows are named with a Row suffix and their texts with a Text suffix, e.g.
            // TimeLeftRow holding TimeLeftText.
            row = Make(name + "Row", parent, Vector3.zero);
            return Add<TextMeshProUGUI>(name + "Text", row.transform, Vector3.zero);
        }

        GameObject Make(string name, Transform parent, Vector3 localPosition)
        {
            // The parent is set before the local position, so the position is relative to the
            // parent. A null parent puts the object at the top level.
            var gameObject = new GameObject(name);
            gameObject.transform.parent = parent;
            gameObject.transform.localPosition = localPosition;
            // Recording here is what lets Send and Dispose reach the object; an object made any
            // other way would get no engine messages.
            objects.Add(gameObject);
            return gameObject;
        }

        T Add<T>(string name, Transform parent, Vector3 localPosition) where T : Component, new()
        {
            // Each call makes a new object, so two Add calls never share an object; extra
            // components go on it through AddComponent.
            return Make(name, parent, localPosition).AddComponent<T>();
        }

        /// <summary>
        /// Sends an engine message to every object, as the engine does each frame.
        /// </summary>
        public void Send(string message)
        {
            // Objects are reached in the order made, so the root gets each message before the
            // objects built after it.
            foreach (var gameObject in objects)
            {
                gameObject.SendMessage(message);
            }
        }

        public void Dispose()
        {
            // Destroys every recorded object; Host calls this only after the feature has ended.
            foreach (var gameObject in objects)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }
    }
}
