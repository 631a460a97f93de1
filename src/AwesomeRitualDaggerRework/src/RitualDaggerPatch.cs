using HarmonyLib;
using Peak.Afflictions;
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

namespace AwesomeRitualDaggerRework
{
    [HarmonyPatch]
    internal static class RitualDaggerPatch
    {
        private const float RewardRadius = 100f;

        private const float VictimInjury = 0.6f;
        private const float VictimPetrify = 0.9f;

        private const float SurviveInjuryHeal = 0.6f;

        private const float SurviveCurseHeal = 0.1f;

        private const float SurviveRegularHeal = 0.4f;

        private const float SurviveBonusStamina = 0.7f;

        private const float DeathRegularHeal = 2f;
        private const float DeathCurseHeal = 0.2f;
        private const float DeathBonusStamina = 1f;
        private const float DeathInfiniteStamina = 12f;
        private const float DeathPetrify = 0.4f;

        private static readonly Dictionary<int, EmbeddedRitualDagger>
            EmbeddedDaggers =
                new Dictionary<int, EmbeddedRitualDagger>();

        // Local-only.
        // This stops a victim from being pulled repeatedly while the short RPC runs.
        private static readonly HashSet<int>
            PullLockedVictims =
                new HashSet<int>();

        private static bool allowRitualDaggerDeath;

        [HarmonyPatch(
            typeof(CharacterAfflictions),
            "DieToRitualDagger")]
        [HarmonyPrefix]
        private static bool DieToRitualDaggerPrefix()
        {
            return allowRitualDaggerDeath;
        }

        // Embedding is now meaningful.
        // Replace the vanilla Petrify roll and the normal dagger consume.
        [HarmonyPatch(
            typeof(Peak.RitualDaggerFeedBehavior),
            "FeedeeAction")]
        [HarmonyPrefix]
        private static bool FeedeeActionPrefix(
            Character fedCharacter,
            Character feeder)
        {
            if (fedCharacter == null)
            {
                return false;
            }

            if (!fedCharacter.IsLocal)
            {
                return false;
            }

            if (fedCharacter.data.dead)
            {
                return false;
            }

            int viewID =
                fedCharacter.photonView.ViewID;

            int storedPetrify =
                fedCharacter.data.petrifyAmount;

            int addedPetrify =
                Mathf.RoundToInt(
                    RitualDagger.PETRIFYAMOUNT * 100f);

            bool wouldDie =
                storedPetrify + addedPetrify >= 100;

            bool savedByCheckpoint =
                false;

            CheckpointFlag checkpointFlag =
                default;

            if (wouldDie)
            {
                savedByCheckpoint =
                    fedCharacter.WillDoCheckpoint(
                        ref checkpointFlag);
            }

            // This weapon is survivable from medical and status items.
            fedCharacter.refs.afflictions.AddStatus(
                CharacterAfflictions.STATUSTYPE.Injury,
                VictimInjury);

            if (!wouldDie)
            {
                // Still visibly petrified.
                fedCharacter.refs.afflictions.AddStatus(
                    CharacterAfflictions.STATUSTYPE.Petrify,
                    VictimPetrify);

                Plugin.Log.LogInfo(
                    $"[DAGGER] Victim {viewID} survived: " +
                    $"{storedPetrify} + {addedPetrify}");

                return false;
            }

            if (savedByCheckpoint)
            {
                fedCharacter.refs.afflictions.AddStatus(
                    CharacterAfflictions.STATUSTYPE.Petrify,
                    VictimPetrify);

                Plugin.Log.LogInfo(
                    $"[DAGGER] Victim {viewID} reached " +
                    "fatal Petrify but checkpointed.");

                return false;
            }

            KillVictimWithDagger(
                fedCharacter);

            Plugin.Log.LogInfo(
                $"[DAGGER] Victim {viewID} killed by Petrify.");

            return false;
        }

        [HarmonyPatch(
            typeof(Peak.RitualDaggerFeedBehavior),
            "FeederAction")]
        [HarmonyPrefix]
        private static bool FeederActionPrefix(
            Peak.RitualDaggerFeedBehavior __instance,
            Character feeder,
            Character fedCharacter)
        {
            if (__instance == null)
            {
                return false;
            }

            if (feeder == null)
            {
                return false;
            }

            if (fedCharacter == null)
            {
                return false;
            }

            if (!feeder.IsLocal)
            {
                return false;
            }

            int actualVictimID =
                fedCharacter.photonView.ViewID;

            int storedPetrify =
                fedCharacter.data.petrifyAmount;

            int addedPetrify =
                Mathf.RoundToInt(
                    RitualDagger
                        .PETRIFYAMOUNT * 100f);

            bool wouldDie =
                storedPetrify + addedPetrify >= 100;

            bool savedByCheckpoint =
                false;

            CheckpointFlag checkpointFlag =
                default;

            if (wouldDie)
            {
                savedByCheckpoint =
                    fedCharacter.WillDoCheckpoint(
                        ref checkpointFlag);
            }

            // Negative means "kill/pull this one",
            // positive means "embed/reset this one".
            int excludeID =
                wouldDie && !savedByCheckpoint
                    ? -actualVictimID
                    : actualVictimID;

            __instance.photonView.RPC(
                "RPC_RitualDaggerBuff",
                RpcTarget.All,
                excludeID);

            if (__instance.item != null)
            {
                __instance.item.StartCoroutine(
                    __instance.item
                        .ConsumeDelayed(false));
            }

            return false;
        }

        [HarmonyPatch(
            typeof(Peak.RitualDaggerFeedBehavior),
            "RPC_RitualDaggerBuff")]
        [HarmonyPrefix]
        private static bool RitualDaggerBuffPrefix(
            Peak.RitualDaggerFeedBehavior __instance,
            int excludeID)
        {
            bool death =
                excludeID < 0;

            int actualVictimID =
                Mathf.Abs(excludeID);

            Character victim =
                FindCharacter(actualVictimID);

            Character feeder =
                PlayerHandler.GetPlayerCharacter(
                    __instance.photonView.Owner);

            if (death)
            {
                RemoveEmbeddedDagger(
                    actualVictimID);
            }
            else if (
                victim != null
                && !victim.data.dead
                && __instance.item != null)
            {
                string daggerPrefabName =
                    GetDaggerPrefabName(
                        __instance,
                        feeder);

                CreateEmbeddedDagger(
                    victim,
                    __instance.item,
                    daggerPrefabName);
            }

            Character local =
                Character.localCharacter;

            if (local == null)
            {
                return false;
            }

            if (local.data.dead)
            {
                return false;
            }

            if (local.photonView.ViewID
                == actualVictimID)
            {
                return false;
            }

            if (feeder == null)
            {
                return false;
            }

            float distance =
                Vector3.Distance(
                    local.transform.position,
                    feeder.transform.position);

            if (distance > RewardRadius)
            {
                return false;
            }

            if (death
                && local.photonView.ViewID
                    == feeder.photonView.ViewID)
            {
                ApplyDeathReward(local);
            }
            else
            {
                ApplyAllyReward(local);
            }

            return false;
        }

        private static void KillVictimWithDagger(
            Character victim)
        {
            if (victim == null)
            {
                return;
            }

            if (!victim.IsLocal)
            {
                return;
            }

            if (victim.data.dead)
            {
                return;
            }

            allowRitualDaggerDeath = true;

            try
            {
                victim.refs.afflictions
                    .DieToRitualDagger();
            }
            finally
            {
                allowRitualDaggerDeath = false;
            }
        }

        private static string GetDaggerPrefabName(
            Peak.RitualDaggerFeedBehavior behavior,
            Character feeder)
        {
            if (feeder != null
                && feeder.player != null
                && feeder.refs != null
                && feeder.refs.items != null
                && feeder.refs.items
                    .currentSelectedSlot.IsSome)
            {
                byte slot =
                    feeder.refs.items
                        .currentSelectedSlot.Value;

                ItemSlot itemSlot =
                    feeder.player.GetItemSlot(
                        slot);

                if (itemSlot != null
                    && !itemSlot.IsEmpty())
                {
                    string prefabName =
                        itemSlot.GetPrefabName();

                    if (!string.IsNullOrEmpty(
                            prefabName))
                    {
                        return CleanPrefabName(
                            prefabName);
                    }
                }
            }

            if (behavior != null
                && behavior.item != null)
            {
                return CleanPrefabName(
                    behavior.item.gameObject.name);
            }

            return "RitualDagger";
        }

        internal static string CleanPrefabName(
            string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "RitualDagger";
            }

            name = name.Replace(
                "(Clone)",
                "").Trim();

            if (name.StartsWith(
                    "0_Items/",
                    System.StringComparison
                        .OrdinalIgnoreCase))
            {
                name =
                    name.Substring(
                        "0_Items/".Length);
            }

            int slash =
                name.LastIndexOf('/');

            if (slash >= 0
                && slash + 1 < name.Length)
            {
                name =
                    name.Substring(
                        slash + 1);
            }

            return name;
        }

        internal static Character FindCharacter(
            int viewID)
        {
            PhotonView view =
                PhotonView.Find(viewID);

            if (view == null)
            {
                return null;
            }

            Character character =
                view.GetComponent<Character>();

            if (character == null)
            {
                character =
                    view
                        .GetComponentInParent<
                            Character>();
            }

            if (character == null)
            {
                character =
                    view
                        .GetComponentInChildren<
                            Character>();
            }

            return character;
        }

        internal static bool HasEmbeddedDagger(
            int victimID)
        {
            return EmbeddedDaggers.TryGetValue(
                victimID,
                out EmbeddedRitualDagger dagger)
                && dagger != null;
        }

        internal static bool TryLockPull(
            int victimID)
        {
            if (PullLockedVictims.Contains(
                    victimID))
            {
                return false;
            }

            PullLockedVictims.Add(victimID);

            return true;
        }

        internal static void UnlockPull(
            int victimID)
        {
            PullLockedVictims.Remove(
                victimID);
        }

        internal static void
            ResetEmbeddedPullRequest(
                int victimID)
        {
            if (EmbeddedDaggers.TryGetValue(
                    victimID,
                    out EmbeddedRitualDagger dagger)
                && dagger != null)
            {
                dagger.ResetPullRequest();
            }
        }

        internal static void
            CreateEmbeddedDagger(
                Character victim,
                Item sourceItem,
                string prefabName)
        {
            if (victim == null)
            {
                return;
            }

            if (sourceItem == null)
            {
                return;
            }

            int victimID =
                victim.photonView.ViewID;

            UnlockPull(victimID);
            DaggerNetwork.ResetVictim(
                victimID);

            RemoveEmbeddedDagger(victimID);

            Transform attachSource =
                null;

            Bodypart torsoBodypart =
                victim.GetBodypart(
                    BodypartType.Torso);

            if (torsoBodypart != null)
            {
                attachSource =
                    torsoBodypart.transform;
            }

            if (attachSource == null
                && victim.refs != null
                && victim.refs.backpackTransform
                    != null)
            {
                attachSource =
                    victim.refs.backpackTransform;
            }

            if (attachSource == null
                && victim.refs != null
                && victim.refs.hip != null)
            {
                attachSource =
                    victim.refs.hip.transform;
            }

            if (attachSource == null)
            {
                attachSource =
                    victim.transform;
            }

            GameObject root =
                new GameObject(
                    "EmbeddedRitualDagger");

            root.layer =
                sourceItem.gameObject.layer;

            root.transform.SetParent(
                attachSource,
                false);

            root.transform.localPosition =
                EmbeddedRitualDagger.BackPosition;

            root.transform.localRotation =
                Quaternion.Euler(
                    EmbeddedRitualDagger.BackRotation);

            SetWorldScale(
                root.transform,
                sourceItem.transform.lossyScale);

            Dictionary<
                Transform,
                Transform> transformMap =
                    new Dictionary<
                        Transform,
                        Transform>();

            transformMap[
                sourceItem.transform] =
                    root.transform;

            CloneChildren(
                sourceItem.transform,
                root.transform,
                transformMap);

            // Copy the complete visible model.
            CopyAllVisuals(transformMap);

            BoxCollider collider =
                root.AddComponent<
                    BoxCollider>();

            Vector3 lossyScale =
                root.transform.lossyScale;

            collider.size =
                new Vector3(
                    SafeDivide(
                        0.30f,
                        Mathf.Abs(lossyScale.x)),
                    SafeDivide(
                        0.40f,
                        Mathf.Abs(lossyScale.y)),
                    SafeDivide(
                        0.30f,
                        Mathf.Abs(lossyScale.z)));

            collider.center =
                Vector3.zero;

            collider.isTrigger =
                true;

            EmbeddedRitualDagger embedded =
                root.AddComponent<
                    EmbeddedRitualDagger>();

            embedded.Initialize(
                victim,
                prefabName,
                attachSource);

            EmbeddedDaggers[victimID] =
                embedded;

            PullLockedVictims.Remove(
                victimID);

            Plugin.Log.LogInfo(
                "[DAGGER] Embedded visual " +
                $"created on {victimID}, " +
                $"prefab {prefabName}");
        }

        private static void CloneChildren(
            Transform source,
            Transform destination,
            Dictionary<
                Transform,
                Transform> transformMap)
        {
            for (
                int i = 0;
                i < source.childCount;
                i++)
            {
                Transform child =
                    source.GetChild(i);

                if (ShouldSkipVisual(child))
                {
                    continue;
                }

                GameObject copy =
                    new GameObject(
                        child.gameObject.name);

                copy.layer =
                    child.gameObject.layer;

                Transform copyTransform =
                    copy.transform;

                copyTransform.SetParent(
                    destination,
                    false);

                copyTransform.localPosition =
                    child.localPosition;

                copyTransform.localRotation =
                    child.localRotation;

                copyTransform.localScale =
                    child.localScale;

                transformMap[child] =
                    copyTransform;

                CloneChildren(
                    child,
                    copyTransform,
                    transformMap);
            }
        }

        private static bool ShouldSkipVisual(
            Transform source)
        {
            if (source == null)
            {
                return true;
            }

            string name =
                source.gameObject.name
                    .ToLowerInvariant();

            if (name.Contains("hand"))
            {
                return true;
            }

            if (name.Contains("finger"))
            {
                return true;
            }

            if (name.Contains("arm"))
            {
                return true;
            }

            if (name.Contains("glove"))
            {
                return true;
            }

            if (name.Contains("wrist"))
            {
                return true;
            }

            return false;
        }

        private static void CopyAllVisuals(
            Dictionary<
                Transform,
                Transform> transformMap)
        {
            foreach (
                KeyValuePair<
                    Transform,
                    Transform> pair
                in transformMap)
            {
                Transform sourceTransform =
                    pair.Key;

                Transform copiedTransform =
                    pair.Value;

                MeshFilter sourceFilter =
                    sourceTransform
                        .GetComponent<
                            MeshFilter>();

                if (sourceFilter != null)
                {
                    MeshFilter filter =
                        copiedTransform.gameObject
                            .AddComponent<
                                MeshFilter>();

                    filter.sharedMesh =
                        sourceFilter.sharedMesh;
                }

                MeshRenderer sourceRenderer =
                    sourceTransform
                        .GetComponent<
                            MeshRenderer>();

                if (sourceRenderer != null)
                {
                    MeshRenderer renderer =
                        copiedTransform.gameObject
                            .AddComponent<
                                MeshRenderer>();

                    renderer.sharedMaterials =
                        sourceRenderer
                            .sharedMaterials;

                    renderer.shadowCastingMode =
                        sourceRenderer
                            .shadowCastingMode;

                    renderer.receiveShadows =
                        sourceRenderer
                            .receiveShadows;

                    renderer.lightProbeUsage =
                        sourceRenderer
                            .lightProbeUsage;

                    renderer.reflectionProbeUsage =
                        sourceRenderer
                            .reflectionProbeUsage;
                }

                SpriteRenderer sourceSprite =
                    sourceTransform
                        .GetComponent<
                            SpriteRenderer>();

                if (sourceSprite != null)
                {
                    SpriteRenderer sprite =
                        copiedTransform.gameObject
                            .AddComponent<
                                SpriteRenderer>();

                    sprite.sprite =
                        sourceSprite.sprite;

                    sprite.sharedMaterial =
                        sourceSprite
                            .sharedMaterial;

                    sprite.flipX =
                        sourceSprite.flipX;

                    sprite.flipY =
                        sourceSprite.flipY;

                    sprite.sortingLayerID =
                        sourceSprite
                            .sortingLayerID;

                    sprite.sortingOrder =
                        sourceSprite
                            .sortingOrder;
                }
            }
        }

        private static void SetWorldScale(
            Transform transform,
            Vector3 worldScale)
        {
            Transform parent =
                transform.parent;

            if (parent == null)
            {
                transform.localScale =
                    worldScale;

                return;
            }

            Vector3 parentScale =
                parent.lossyScale;

            transform.localScale =
                new Vector3(
                    SafeDivide(
                        worldScale.x,
                        parentScale.x),
                    SafeDivide(
                        worldScale.y,
                        parentScale.y),
                    SafeDivide(
                        worldScale.z,
                        parentScale.z));
        }

        private static float SafeDivide(
            float value,
            float divisor)
        {
            if (Mathf.Abs(divisor) < 0.0001f)
            {
                return value;
            }

            return value / divisor;
        }

        internal static void
            RemoveEmbeddedDagger(
                int victimID)
        {
            PullLockedVictims.Remove(
                victimID);

            if (!EmbeddedDaggers.TryGetValue(
                    victimID,
                    out EmbeddedRitualDagger dagger))
            {
                return;
            }

            EmbeddedDaggers.Remove(
                victimID);

            if (dagger != null)
            {
                Object.Destroy(
                    dagger.gameObject);
            }
        }

        internal static void
            ApplyPullEffects(
                Character victim)
        {
            if (victim == null)
            {
                return;
            }

            if (!victim.IsLocal)
            {
                return;
            }

            if (victim.data.dead)
            {
                return;
            }

            victim.refs.afflictions.AddStatus(
                CharacterAfflictions.STATUSTYPE
                    .Injury,
                0.4f);

            victim.refs.afflictions
                .SubtractStatus(
                    CharacterAfflictions
                        .STATUSTYPE.Petrify,
                    DeathCurseHeal,
                    false,
                    false);

            Plugin.Log.LogInfo(
                "[DAGGER] Pullout applied " +
                "+40 Injury, -20 Petrify.");
        }

        private static void ApplyAllyReward(
            Character character)
        {
            CharacterAfflictions
                afflictions =
                    character.refs
                        .afflictions;

            // Remove the dagger's own Injury first.
            afflictions.SubtractStatus(
                CharacterAfflictions
                    .STATUSTYPE.Injury,
                VictimInjury,
                false,
                false);

            afflictions.SubtractStatus(
                CharacterAfflictions
                    .STATUSTYPE.Curse,
                SurviveCurseHeal,
                false,
                false);

            HealRegularStatuses(
                afflictions,
                SurviveRegularHeal);

            character.AddExtraStamina(
                SurviveBonusStamina);

            Plugin.Log.LogInfo(
                "[DAGGER] Applied ally reward.");
        }

        private static void ApplyDeathReward(
            Character character)
        {
            CharacterAfflictions
                afflictions =
                    character.refs
                        .afflictions;

            afflictions.SubtractStatus(
                CharacterAfflictions
                    .STATUSTYPE.Injury,
                DeathRegularHeal,
                false,
                false);

            afflictions.SubtractStatus(
                CharacterAfflictions
                    .STATUSTYPE.Curse,
                DeathCurseHeal,
                false,
                false);

            HealRegularStatuses(
                afflictions,
                DeathRegularHeal);

            character.AddExtraStamina(
                DeathBonusStamina);

            afflictions.AddAffliction(
                new Affliction_InfiniteStamina(
                    DeathInfiniteStamina),
                false);

            afflictions.AddStatus(
                CharacterAfflictions
                    .STATUSTYPE.Petrify,
                DeathPetrify);

            Plugin.Log.LogInfo(
                "[DAGGER] Applied dagger-user " +
                "death reward.");
        }

        private static void HealRegularStatuses(
            CharacterAfflictions afflictions,
            float amount)
        {
            CharacterAfflictions.STATUSTYPE[]
                statuses =
                    new[]
                    {
                        CharacterAfflictions
                            .STATUSTYPE.Poison,
                        CharacterAfflictions
                            .STATUSTYPE.Weight,
                        CharacterAfflictions
                            .STATUSTYPE.Cold,
                        CharacterAfflictions
                            .STATUSTYPE.Hunger,
                        CharacterAfflictions
                            .STATUSTYPE.Spores,
                        CharacterAfflictions
                            .STATUSTYPE.Drowsiness,
                        CharacterAfflictions
                            .STATUSTYPE.Crab
                    };

            foreach (
                CharacterAfflictions.STATUSTYPE
                    status in statuses)
            {
                afflictions.SubtractStatus(
                    status,
                    amount,
                    false,
                    false);
            }
        }
    }
}
