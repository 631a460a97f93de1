/*
 * Spreads the pulling of an embedded dagger to every client through one Photon event. RequestPull
 * asks RitualDaggerPatch whether the victim has a dagger and takes its pull lock, then raises the
 * event to all receivers, the sender included; a failed send undoes the lock and the pending pull.
 * OnEvent, subscribed between Initialize and Shutdown, lets only the first event per victim
 * through, removes the dagger and applies the pull effects, and on the puller's own client alone
 * spawns the item prefab. ResetVictim must run before a victim's next dagger can be pulled.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using UnityEngine;

namespace AwesomeRitualDaggerRework
{
    internal static class DaggerNetwork
    {
        /// <summary>
        /// OnEvent sees every custom event on the client, so it drops every code other than this
        /// one.
        /// </summary>
        private const byte PullEventCode = 142;

        // Every client.
        // The first pull of an embedded dagger counts; a later one is ignored.
        private static readonly HashSet<int>
            PulledVictims =
                new HashSet<int>();

        internal static void Initialize()
        {
            PhotonNetwork.NetworkingClient
                .EventReceived += OnEvent;
        }

        internal static void Shutdown()
        {
            PhotonNetwork.NetworkingClient
                .EventReceived -= OnEvent;
        }

        /// <summary>
        /// Without this call a victim's ID stays in PulledVictims, and every later pull event for
        /// that victim is ignored.
        /// </summary>
        internal static void ResetVictim(
            int victimID)
        {
            PulledVictims.Remove(
                victimID);
        }

        internal static void RequestPull(
            int victimID,
            int pullerID,
            string prefabName)
        {
            if (!RitualDaggerPatch
                    .HasEmbeddedDagger(
                        victimID))
            {
                return;
            }

            if (!RitualDaggerPatch
                    .TryLockPull(
                        victimID))
            {
                return;
            }

            object[] content =
                new object[]
                {
                    victimID,
                    pullerID,
                    prefabName
                };

            // ReceiverGroup.All sends the event back to the sender too, so removal and effects
            // take the same path through OnEvent on every client.
            bool sent =
                PhotonNetwork.RaiseEvent(
                    PullEventCode,
                    content,
                    new RaiseEventOptions
                    {
                        Receivers =
                            ReceiverGroup.All
                    },
                    SendOptions.SendReliable);

            if (sent)
            {
                return;
            }

            // The lock and the pending request are both undone, so a later request for this victim
            // can try again.
            RitualDaggerPatch.UnlockPull(
                victimID);

            RitualDaggerPatch
                .ResetEmbeddedPullRequest(
                    victimID);

            Plugin.Log.LogError(
                "[DAGGER] Pull event not sent | " +
                $"victim={victimID}");
        }

        private static void OnEvent(
            EventData photonEvent)
        {
            if (photonEvent.Code
                != PullEventCode)
            {
                return;
            }

            // The layout must match the array built in RequestPull: victim, puller, prefab name;
            // content of any other shape makes these casts throw.
            object[] content =
                (object[])photonEvent.CustomData;

            int victimID =
                (int)content[0];

            int pullerID =
                (int)content[1];

            string prefabName =
                (string)content[2];

            // HashSet.Add returns false when the ID is already there, which turns a second pull of
            // the same victim into a no-op.
            if (!PulledVictims.Add(
                    victimID))
            {
                Plugin.Log.LogInfo(
                    "[DAGGER] Pull ignored, already pulled | " +
                    $"victim={victimID} " +
                    $"puller={pullerID}");

                return;
            }

            RitualDaggerPatch
                .RemoveEmbeddedDagger(
                    victimID);

            Plugin.Log.LogInfo(
                "[DAGGER] Dagger pulled out | " +
                $"victim={victimID} " +
                $"puller={pullerID}");

            RitualDaggerPatch
                .ApplyPullEffects(
                    RitualDaggerPatch
                        .FindCharacter(
                            victimID));

            Character local =
                Character.localCharacter;

            if (local == null)
            {
                return;
            }

            // Only the puller's client spawns the item, and since PhotonNetwork.Instantiate
            // creates it for everyone, one copy exists per pull.
            if (local.photonView.ViewID
                != pullerID)
            {
                return;
            }

            PhotonNetwork.Instantiate(
                "0_Items/" + prefabName,
                local.transform.position,
                Quaternion.identity);

            Plugin.Log.LogInfo(
                "[DAGGER] Dagger returned to puller " +
                $"{pullerID}, prefab {prefabName}");
        }
    }
}
