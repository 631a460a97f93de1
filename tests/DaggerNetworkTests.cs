/*
 * Tests the pull of an embedded Ritual Dagger as each client sees it: a test picks its client by
 * setting Character.localCharacter, then stabs with Embed and pulls with Pull. The stub network
 * hands every event raised to all straight back to this process, so a test can replay a pull event
 * or switch client between raises.
 */
using System;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;
using STATUSTYPE = CharacterAfflictions.STATUSTYPE;

namespace AwesomeRitualDaggerRework.Tests
{
    public class DaggerNetworkTests : PluginTest
    {
        private readonly Character puller = GameSpawner.SpawnCharacter("Puller");

        [Fact]
        public void PullOnVictimClientInjuresAndRemovesDagger()
        {
            Character.localCharacter = victim;
            Embed(feeder, victim);

            Pull(puller, victim);

            // The stab gave 0.6 Injury and 0.9 Petrify, and the pull adds 0.4 Injury and takes 0.2
            // Petrify off.
            Assert.Equal(0.6f + 0.4f, Status(victim, STATUSTYPE.Injury), 3);
            Assert.Equal(0.9f - 0.2f, Status(victim, STATUSTYPE.Petrify), 3);
            Assert.True(EmbeddedDagger(victim) == null);
        }

        [Fact]
        public void PullOnPullerClientReturnsDaggerItem()
        {
            Character.localCharacter = puller;
            puller.transform.position = new Vector3(3f, 1f, 0f);
            Embed(feeder, victim);

            Pull(puller, victim);

            Assert.Equal(puller.transform.position, Assert.Single(DroppedDaggers()).transform.position);
        }

        [Fact]
        public void RepeatedPullEventIsIgnoredUntilNewDaggerIsEmbedded()
        {
            EventData sent = null;
            Action<EventData> capture = photonEvent => sent = photonEvent;
            PhotonNetwork.NetworkingClient.EventReceived += capture;
            Character.localCharacter = victim;
            Embed(feeder, victim);
            Pull(puller, victim);

            // sent holds the last event received up to the pull; raising it again as the victim
            // and then as the puller changes nothing, so Petrify stays at 0.7 and no dagger drops.
            RaiseAgain(sent);
            Character.localCharacter = puller;
            RaiseAgain(sent);

            Assert.Equal(0.7f, Status(victim, STATUSTYPE.Petrify), 3);
            Assert.Empty(DroppedDaggers());

            Character.localCharacter = victim;
            Embed(feeder, victim);
            Pull(puller, victim);
            PhotonNetwork.NetworkingClient.EventReceived -= capture;

            // A new stab lifts 0.7 by 0.9, which the stub's clamp holds at 1, and its pull takes
            // 0.2 off.
            Assert.Equal(1f - 0.2f, Status(victim, STATUSTYPE.Petrify), 3);
        }

        [Fact]
        public void PullIsNotAnsweredAfterShutdown()
        {
            Character.localCharacter = puller;
            Embed(feeder, victim);

            UnityEngine.Object.Destroy(host);
            Pull(puller, victim);

            Assert.False(EmbeddedDagger(victim) == null);
            Assert.False(EmbeddedDagger(victim).IsConstantlyInteractable(puller));
            Assert.Empty(DroppedDaggers());
        }

        private static void RaiseAgain(EventData sent)
        {
            PhotonNetwork.RaiseEvent(
                sent.Code,
                sent.CustomData,
                new RaiseEventOptions { Receivers = ReceiverGroup.All },
                SendOptions.SendReliable);
        }
    }
}
