// Stand-in for PEAK, the game: its characters with their statuses and items, the Ritual Dagger's feed behaviour
// with plain vanilla bodies, the checkpoint flag, the interaction interfaces, and the game's spawning of a
// player's character and of a Ritual Dagger in a player's hand. No game logic beyond that.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Peak.Afflictions;
using Photon.Pun;
using UnityEngine;

public class Character : MonoBehaviourPun
{
    public static Character localCharacter;

    public CharacterData data = new CharacterData();

    public CharacterRefs refs = new CharacterRefs();

    public Player player;

    public bool IsLocal => this == localCharacter;

    // A planted checkpoint flag saves the character.
    public bool WillDoCheckpoint(ref CheckpointFlag flag)
    {
        CheckpointFlag[] flags = FindObjectsOfType<CheckpointFlag>();

        if (flags.Length == 0)
        {
            return false;
        }

        flag = flags[0];
        return true;
    }

    public Bodypart GetBodypart(BodypartType partType)
    {
        return GetComponentsInChildren<Bodypart>().FirstOrDefault(part => part.partType == partType);
    }

    public void AddExtraStamina(float amount)
    {
        data.extraStamina += amount;
    }
}

public class CharacterData
{
    public bool dead;

    // The Petrify status in percent.
    public int petrifyAmount;

    public float extraStamina;
}

public class CharacterRefs
{
    public CharacterAfflictions afflictions;
    public CharacterItems items;
    public Transform backpackTransform;
    public Bodypart hip;
}

public class CharacterItems
{
    public Optionable<byte> currentSelectedSlot;
}

public struct Optionable<T>
{
    public bool IsSome;
    public T Value;
}

public class Player
{
    public ItemSlot[] itemSlots = { new ItemSlot() };

    public ItemSlot GetItemSlot(byte slot)
    {
        return itemSlots[slot];
    }
}

public class ItemSlot
{
    public string prefabName;

    public bool IsEmpty()
    {
        return string.IsNullOrEmpty(prefabName);
    }

    public string GetPrefabName()
    {
        return prefabName;
    }
}

public class Item : MonoBehaviourPun
{
    // Used up: the item leaves the world.
    public IEnumerator ConsumeDelayed(bool ignoreActions)
    {
        yield return null;
        Destroy(gameObject);
    }
}

public class CharacterAfflictions : MonoBehaviour
{
    public enum STATUSTYPE
    {
        Injury,
        Petrify,
        Curse,
        Poison,
        Weight,
        Cold,
        Hunger,
        Spores,
        Drowsiness,
        Crab
    }

    public float[] currentStatuses = new float[10];

    public List<Affliction> afflictionList = new List<Affliction>();

    public float GetCurrentStatus(STATUSTYPE statusType)
    {
        return currentStatuses[(int)statusType];
    }

    public void AddStatus(STATUSTYPE statusType, float amount)
    {
        SetStatus(statusType, GetCurrentStatus(statusType) + amount);
    }

    public void SubtractStatus(STATUSTYPE statusType, float amount, bool fromRPC, bool decreasedNaturally)
    {
        SetStatus(statusType, GetCurrentStatus(statusType) - amount);
    }

    public void AddAffliction(Affliction affliction, bool fromRPC)
    {
        afflictionList.Add(affliction);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DieToRitualDagger()
    {
        GetComponent<Character>().data.dead = true;
    }

    private void SetStatus(STATUSTYPE statusType, float value)
    {
        currentStatuses[(int)statusType] = System.Math.Clamp(value, 0f, 1f);

        if (statusType == STATUSTYPE.Petrify)
        {
            GetComponent<Character>().data.petrifyAmount = Mathf.RoundToInt(currentStatuses[(int)statusType] * 100f);
        }
    }
}

public class RitualDagger
{
    public const float PETRIFYAMOUNT = 0.25f;
}

public class CheckpointFlag : MonoBehaviour
{
}

public enum BodypartType
{
    Torso
}

public class Bodypart : MonoBehaviour
{
    public BodypartType partType;
}

public static class PlayerHandler
{
    public static Character GetPlayerCharacter(Photon.Realtime.Player player)
    {
        return Object.FindObjectsOfType<Character>().FirstOrDefault(character => character.photonView.Owner == player);
    }
}

public interface IInteractible
{
    bool IsInteractible(Character interactor);

    bool IsPrimaryInteractible(Character interactor);

    bool IsSecondaryInteractible(Character interactor);

    void Interact(Character interactor);

    void HoverEnter();

    void HoverExit();

    Vector3 Center();

    Transform GetTransform();

    string GetInteractionText();

    string GetSecondaryInteractionText();

    string GetName();
}

// The game's interaction calls IsConstantlyInteractable, then, after GetInteractTime seconds of holding,
// Interact_CastFinished.
public interface IInteractibleConstant : IInteractible
{
    bool holdOnFinish { get; }

    bool IsConstantlyInteractable(Character interactor);

    float GetInteractTime(Character interactor);

    void Interact_CastFinished(Character interactor);

    void CancelCast(Character interactor);

    void ReleaseInteract(Character interactor);
}

public static class GameSpawner
{
    public static Character SpawnCharacter(string name)
    {
        GameObject body = new GameObject(name);
        body.AddComponent<PhotonView>().Owner = new Photon.Realtime.Player();

        Character character = body.AddComponent<Character>();
        character.refs.afflictions = body.AddComponent<CharacterAfflictions>();
        character.refs.items = new CharacterItems();
        character.player = new Player();

        AddChild(body, "Torso").AddComponent<Bodypart>().partType = BodypartType.Torso;
        return character;
    }

    // The dagger in the holder's hand: a mesh child and a hand child; the selected slot names its prefab.
    public static Peak.RitualDaggerFeedBehavior SpawnRitualDagger(Character holder)
    {
        GameObject dagger = AddChild(holder.gameObject, "RitualDagger");
        dagger.AddComponent<PhotonView>().Owner = holder.photonView.Owner;

        Peak.RitualDaggerFeedBehavior behavior = dagger.AddComponent<Peak.RitualDaggerFeedBehavior>();
        behavior.item = dagger.AddComponent<Item>();

        GameObject mesh = AddChild(dagger, "DaggerMesh");
        mesh.AddComponent<MeshFilter>().sharedMesh = new Mesh();
        mesh.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material() };
        AddChild(dagger, "Hand").AddComponent<MeshFilter>().sharedMesh = new Mesh();

        holder.player.itemSlots[0].prefabName = "0_Items/RitualDagger";
        holder.refs.items.currentSelectedSlot = new Optionable<byte> { IsSome = true, Value = 0 };
        return behavior;
    }

    private static GameObject AddChild(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}

namespace Peak
{
    public class RitualDaggerFeedBehavior : MonoBehaviourPun
    {
        public Item item;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FeedeeAction(Character fedCharacter, Character feeder)
        {
            fedCharacter.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Petrify, RitualDagger.PETRIFYAMOUNT);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FeederAction(Character feeder, Character fedCharacter)
        {
            photonView.RPC("RPC_RitualDaggerBuff", RpcTarget.All, fedCharacter.photonView.ViewID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RPC_RitualDaggerBuff(int excludeID)
        {
        }
    }
}

namespace Peak.Afflictions
{
    public class Affliction
    {
    }

    public class Affliction_InfiniteStamina : Affliction
    {
        public float totalTime;

        public Affliction_InfiniteStamina(float totalTime)
        {
            this.totalTime = totalTime;
        }
    }
}
