using System;
using System.IO;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

// The plugin's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AwesomeRitualDaggerRework.Tests
{
    // Each test starts the plugin as BepInEx does, plays the game as it would, and ends its world.
    public abstract class PluginTest : IDisposable
    {
        /// <summary>
        /// Every status except Injury, Petrify and Curse. The feeder's reward lowers all of these
        /// alike.
        /// </summary>
        protected static readonly CharacterAfflictions.STATUSTYPE[] RegularStatuses =
        {
            CharacterAfflictions.STATUSTYPE.Poison,
            CharacterAfflictions.STATUSTYPE.Weight,
            CharacterAfflictions.STATUSTYPE.Cold,
            CharacterAfflictions.STATUSTYPE.Hunger,
            CharacterAfflictions.STATUSTYPE.Spores,
            CharacterAfflictions.STATUSTYPE.Drowsiness,
            CharacterAfflictions.STATUSTYPE.Crab
        };

        protected readonly StringWriter log = new StringWriter();

        protected readonly GameObject host = new GameObject("BepInEx_Manager");

        protected readonly Character feeder;

        protected readonly Character victim;

        private readonly TextWriter console = Console.Out;

        protected PluginTest()
        {
            // Redirected before the plugin starts, so that its startup lines land in log.
            Console.SetOut(log);
            host.AddComponent<Plugin>();
            feeder = GameSpawner.SpawnCharacter("Feeder");
            victim = GameSpawner.SpawnCharacter("Victim");
        }

        public void Dispose()
        {
            foreach (GameObject gameObject in UnityEngine.Object.FindObjectsOfType<GameObject>())
            {
                // Leaves nothing of this test's world, host included, for the next test, because
                // the plugin's state outlives the instance.
                UnityEngine.Object.Destroy(gameObject);
            }

            Console.SetOut(console);
        }

        protected static float Status(Character character, CharacterAfflictions.STATUSTYPE statusType)
        {
            return character.refs.afflictions.GetCurrentStatus(statusType);
        }

        protected static IInteractibleConstant EmbeddedDagger(Character victim)
        {
            // Finds the dagger embedded under the victim, and gives null once it is removed. The
            // held dagger sits under the feeder, so it is never found here.
            return victim.GetComponentInChildren<IInteractibleConstant>();
        }

        protected static GameObject[] DroppedDaggers()
        {
            // Unity names instantiated copies "(Clone)", which tells a dropped dagger apart from
            // the held one named "RitualDagger".
            return UnityEngine.Object.FindObjectsOfType<GameObject>().Where(item => item.name == "RitualDagger(Clone)").ToArray();
        }

        // The stab as every client sees it: the feeder's buff RPC arrives, then the victim's own action.
        protected static void Embed(Character feeder, Character victim)
        {
            Peak.RitualDaggerFeedBehavior dagger = GameSpawner.SpawnRitualDagger(feeder);
            // The victim's view ID goes as excludeID, as FeederAction sends it, so the victim gets
            // no buff.
            dagger.photonView.RPC("RPC_RitualDaggerBuff", RpcTarget.All, victim.photonView.ViewID);
            dagger.FeedeeAction(victim, feeder);
        }

        // The game's interaction with the dagger in the victim's back, held to the end.
        protected static void Pull(Character puller, Character victim)
        {
            IInteractibleConstant dagger = EmbeddedDagger(victim);
            // The game checks this before the hold starts, so a pull that isn't offered fails
            // here.
            Assert.True(dagger.IsConstantlyInteractable(puller));
            dagger.Interact_CastFinished(puller);
        }
    }
}
