/*
 * Scene component that bundles what the boat game needs: settings, controllers, checkpoint sets,
 * networking pieces and UI. It forwards Photon RPCs and ownership changes to delegates assigned by
 * logic classes. raceInfo is runtime state and is not serialized.
 */
using UnityEngine;
using System;
using Bowser.Repulsion;
using Photon.Pun;
using Photon.Realtime;
using InspectorToolkit;
using Bowser.Core;
using System.Collections.Generic;

namespace Bowser.RCVehicle
{

    public class RCBoatFeatureData : MonoBehaviour, IOnPhotonViewOwnerChange, IPhotonViewCallback
    {

        //
        // Serialized


        //
        // Gameplay

        public RCGameModeSettings settings;
        public RCControllerData[] rcControllers;
        public RepulsionData rcRepulsionData;
        public List<RCVehicleEngineAudioData> vehiclesEngineAudio;
        public RCAudioListenerArea listenerArea;



        //
        // Game modes;

        [Header("Games")]
        public CheckpointData[] checkpointsNormalMode;
        public CheckpointData[] checkpointsPointMode;
        public Transform ringRoot;



        //
        // Networking

        [Header("Networking")]
        public PhotonView photonView;
        public PhotonObservableProxy observableProxy;
        public NetworkOwnedObject networkOwnedObject;



        //
        // UI

        [Header("UI")]
        public RCMenuData menuData;

        /// <summary>
        /// Each RPC method calls its delegate only when one is set, so an RPC that arrives before
        /// registration is dropped.
        /// </summary>
        public Action<int, int> onTakeRingRPC;
        public Action<int> onFinishRaceHostRPC;
        public Action<int> onFinishRaceClientRPC;
        public Action<Player, Player> onOwnerChanged;



        //
        // Non-serialized


        [NonSerialized, ShowInInspector]
        public RCRaceInfo raceInfo;



        /// <summary>
        /// Photon finds this method by name, so its name must match the string senders use.
        /// </summary>
        [PunRPC]
        public void BowserOnTakeRingRPC(int ringIndex, int vehicleIndex)
        {
            if (onTakeRingRPC != null)
            {
                onTakeRingRPC(ringIndex, vehicleIndex);
            }
        }


        [PunRPC]
        public void BowserOnGetFinishRaceFromHostRPC(int boatIndex)
        {
            if (onFinishRaceClientRPC != null)
            {
                onFinishRaceClientRPC(boatIndex);
            }
        }

        [PunRPC]
        public void BowserOnSendFinishRaceToHostRPC(int boatIndex)
        {
            if (onFinishRaceHostRPC != null)
            {
                onFinishRaceHostRPC(boatIndex);
            }
        }



        /// <summary>
        /// Called by Photon when ownership of the view changes. The players are passed on in new,
        /// previous order.
        /// </summary>
        public void OnOwnerChange(Player newOwner, Player previousOwner)
        {
            if (onOwnerChanged != null)
            {
                onOwnerChanged(newOwner, previousOwner);
            }
        }
    }

}
