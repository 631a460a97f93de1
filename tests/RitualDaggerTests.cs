/*
 * Tests what the plugin's patches do to the Ritual Dagger: its start-up log and Harmony prefixes,
 * the blocked vanilla death, the stab as the victim's, feeder's and other clients see it, the buff
 * to players near the feeder, and the dagger embedded in the victim's torso. Each test picks its
 * client by setting Character.localCharacter before calling the feed methods or the buff RPC,
 * which the stub runs at once in this process.
 */
using System.Linq;
using HarmonyLib;
using Peak.Afflictions;
using Photon.Pun;
using UnityEngine;
using Xunit;
using STATUSTYPE = CharacterAfflictions.STATUSTYPE;

namespace AwesomeRitualDaggerRework.Tests
{
    public class RitualDaggerTests : PluginTest
    {
        [Fact]
        public void StartLogsAndPatchesTheGame()
        {
            string output = log.ToString();
            Assert.Contains("AwesomeRitualDaggerRework starting...", output);
            Assert.Contains("[PATCH OK] Ritual Dagger Rework", output);
            Assert.Contains("AwesomeRitualDaggerRework loaded!", output);

            foreach (string method in new[] { "FeedeeAction", "FeederAction", "RPC_RitualDaggerBuff" })
            {
                // A prefix on all three feed methods and on DieToRitualDagger shows the patches
                // took hold.
                Assert.NotEmpty(Harmony.GetPatchInfo(typeof(Peak.RitualDaggerFeedBehavior).GetMethod(method)).Prefixes);
            }

            Assert.NotEmpty(Harmony.GetPatchInfo(typeof(CharacterAfflictions).GetMethod("DieToRitualDagger")).Prefixes);
        }

        [Fact]
        public void VanillaRitualDaggerDeathIsBlocked()
        {
            // The stub's body sets dead to true, so dead staying false shows the plugin's prefix
            // stops it.
            victim.refs.afflictions.DieToRitualDagger();

            Assert.False(victim.data.dead);
        }

        [Fact]
        public void StabOnVictimClientInjuresAndPetrifies()
        {
            Character.localCharacter = victim;

            GameSpawner.SpawnRitualDagger(feeder).FeedeeAction(victim, feeder);

            // One stab gives 0.6 Injury and 0.9 Petrify, not the 0.25 Petrify that the stub's own
            // FeedeeAction body adds.
            Assert.Equal(0.6f, Status(victim, STATUSTYPE.Injury), 3);
            Assert.Equal(0.9f, Status(victim, STATUSTYPE.Petrify), 3);
            Assert.False(victim.data.dead);
        }

        [Fact]
        public void FatalStabKillsUnlessCheckpointSaves()
        {
            Character.localCharacter = victim;
            // From 0.9 the stab's 0.9 passes 1; with a CheckpointFlag present, the stub's
            // WillDoCheckpoint finds it and the victim lives with Petrify held at 1.
            victim.refs.afflictions.AddStatus(STATUSTYPE.Petrify, 0.9f);
            GameObject flag = new GameObject("Flag");
            flag.AddComponent<CheckpointFlag>();

            GameSpawner.SpawnRitualDagger(feeder).FeedeeAction(victim, feeder);

            Assert.False(victim.data.dead);
            Assert.Equal(1f, Status(victim, STATUSTYPE.Petrify), 3);

            // Without the flag the same stab, from 1, kills.
            Object.Destroy(flag);
            GameSpawner.SpawnRitualDagger(feeder).FeedeeAction(victim, feeder);

            Assert.True(victim.data.dead);
        }

        [Fact]
        public void StabOnAnotherClientDoesNothing()
        {
            Character.localCharacter = feeder;

            GameSpawner.SpawnRitualDagger(feeder).FeedeeAction(victim, feeder);

            Assert.Equal(0f, Status(victim, STATUSTYPE.Injury));
            Assert.Equal(0f, Status(victim, STATUSTYPE.Petrify));
        }

        [Fact]
        public void StabOnFeederClientEmbedsDaggerRewardsFeederAndUsesItUp()
        {
            Character.localCharacter = feeder;
            // Every status starts at 1, so the rewards checked below are cuts of 0.6 Injury, 0.1
            // Curse and 0.4 for each regular status, plus 0.7 extra stamina.
            SetAllStatuses(feeder);
            Peak.RitualDaggerFeedBehavior dagger = GameSpawner.SpawnRitualDagger(feeder);
            // Taken before the stab, to check that the embedded copy shares this mesh.
            Mesh mesh = dagger.GetComponentsInChildren<MeshFilter>()[0].sharedMesh;

            dagger.FeederAction(feeder, victim);

            Transform embedded = EmbeddedDagger(victim).GetTransform();
            Assert.Equal(victim.GetBodypart(BodypartType.Torso).transform, embedded.parent);
            Assert.True(embedded.GetComponent<BoxCollider>().isTrigger);
            // The embedded copy has only one MeshFilter, sharing the held dagger's first mesh, so
            // the hand child's mesh is not carried over.
            Assert.Same(mesh, embedded.GetComponentsInChildren<MeshFilter>().Single().sharedMesh);
            Assert.Equal(0.4f, Status(feeder, STATUSTYPE.Injury), 3);
            Assert.Equal(0.9f, Status(feeder, STATUSTYPE.Curse), 3);
            Assert.All(RegularStatuses, status => Assert.Equal(0.6f, Status(feeder, status), 3));
            Assert.Equal(0.7f, feeder.data.extraStamina, 3);
            // Compared with == null, since a destroyed Unity object only equals null this way; the
            // used-up item is destroyed.
            Assert.True(dagger.item == null);
        }

        [Fact]
        public void FatalStabOnFeederClientRemovesDaggerAndGivesDeathReward()
        {
            Character.localCharacter = feeder;
            GameSpawner.SpawnRitualDagger(feeder).FeederAction(feeder, victim);
            // The first stab embedded a dagger; Petrify at 0.9 makes the second stab fatal as this
            // client sees it.
            victim.refs.afflictions.AddStatus(STATUSTYPE.Petrify, 0.9f);

            GameSpawner.SpawnRitualDagger(feeder).FeederAction(feeder, victim);

            Assert.True(EmbeddedDagger(victim) == null);
            Assert.Single(feeder.refs.afflictions.afflictionList.OfType<Affliction_InfiniteStamina>());
            Assert.Equal(0.4f, Status(feeder, STATUSTYPE.Petrify), 3);
            // 0.7 from the first stab's reward, plus 1 from the fatal one.
            Assert.Equal(0.7f + 1f, feeder.data.extraStamina, 3);
        }

        [Fact]
        public void BuffRewardsOnlyBystandersNearTheFeeder()
        {
            Character near = GameSpawner.SpawnCharacter("Near");
            Character far = GameSpawner.SpawnCharacter("Far");
            // Spawned characters stand at the origin with the feeder, so near is 0 away and far is
            // 150 away.
            far.transform.position = new Vector3(150f, 0f, 0f);
            Peak.RitualDaggerFeedBehavior dagger = GameSpawner.SpawnRitualDagger(feeder);

            foreach (Character client in new[] { near, far, victim })
            {
                Character.localCharacter = client;
                // Each pass plays one client receiving the same buff RPC; the victim's view ID is
                // the one left out, so the victim gains nothing.
                dagger.photonView.RPC("RPC_RitualDaggerBuff", RpcTarget.All, victim.photonView.ViewID);
            }

            Assert.Equal(0.7f, near.data.extraStamina, 3);
            Assert.Equal(0f, far.data.extraStamina);
            Assert.Equal(0f, victim.data.extraStamina);
        }

        [Fact]
        public void EmbeddedDaggerStaysOnTorsoUntilVictimDies()
        {
            Character.localCharacter = feeder;
            Embed(feeder, victim);
            Transform dagger = EmbeddedDagger(victim).GetTransform();
            // Detached and moved; a frame later it is back on the torso at its fixed offset.
            dagger.SetParent(null, false);
            dagger.localPosition = Vector3.zero;

            MonoBehaviour.PassFrame();

            Assert.Equal(victim.GetBodypart(BodypartType.Torso).transform, dagger.parent);
            Assert.Equal(new Vector3(0f, 0.08f, -0.14f), dagger.localPosition);

            // Once the victim is dead, the next frame removes the dagger.
            victim.data.dead = true;
            MonoBehaviour.PassFrame();

            Assert.True(dagger == null);
        }

        [Fact]
        public void EmbeddedDaggerGoesWithItsVictim()
        {
            Character.localCharacter = feeder;
            Embed(feeder, victim);
            Transform dagger = EmbeddedDagger(victim).GetTransform();
            dagger.SetParent(null, false);

            Object.Destroy(victim.gameObject);
            MonoBehaviour.PassFrame();

            Assert.True(dagger == null);
        }

        [Fact]
        public void VictimAndDeadPlayersCannotPull()
        {
            Character bystander = GameSpawner.SpawnCharacter("Bystander");
            Embed(feeder, victim);
            IInteractibleConstant dagger = EmbeddedDagger(victim);

            // Only a living character other than the victim may pull.
            feeder.data.dead = true;

            Assert.False(dagger.IsConstantlyInteractable(victim));
            Assert.False(dagger.IsConstantlyInteractable(feeder));
            Assert.True(dagger.IsConstantlyInteractable(bystander));
        }

        private static void SetAllStatuses(Character character)
        {
            // Each of the ten statuses goes from 0 to 1.
            foreach (STATUSTYPE status in System.Enum.GetValues<STATUSTYPE>())
            {
                character.refs.afflictions.AddStatus(status, 1f);
            }
        }
    }
}
