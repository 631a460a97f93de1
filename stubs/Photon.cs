// Stand-in for Photon PUN 2, the game's network, in one process: this process is one client, and what it sends
// to all comes back to it at once. View IDs are handed out in order; no server is reached.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
    }

    public enum ReceiverGroup
    {
        Others,
        All
    }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
    }

    public class LoadBalancingClient
    {
        public event Action<ExitGames.Client.Photon.EventData> EventReceived;

        internal void Receive(ExitGames.Client.Photon.EventData photonEvent)
        {
            EventReceived?.Invoke(photonEvent);
        }
    }
}

namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code;
        public object CustomData;
    }

    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };

        public bool Reliability;
    }
}

namespace Photon.Pun
{
    public enum RpcTarget
    {
        All
    }

    public class PhotonView : MonoBehaviour
    {
        private static readonly Dictionary<int, PhotonView> Views = new Dictionary<int, PhotonView>();

        private static int lastViewID;

        public int ViewID { get; private set; }

        public Realtime.Player Owner { get; internal set; }

        public static PhotonView Find(int viewID)
        {
            Views.TryGetValue(viewID, out PhotonView view);
            return view;
        }

        // Every target is this client: the method runs on the components of this view's GameObject.
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo method = behaviour.GetType().GetMethod(
                    methodName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                method?.Invoke(behaviour, parameters);
            }
        }

        private void Awake()
        {
            ViewID = ++lastViewID;
            Views[ViewID] = this;
        }

        private void OnDestroy()
        {
            Views.Remove(ViewID);
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public static class PhotonNetwork
    {
        public static Realtime.LoadBalancingClient NetworkingClient { get; } = new Realtime.LoadBalancingClient();

        public static bool RaiseEvent(
            byte eventCode,
            object eventContent,
            Realtime.RaiseEventOptions raiseEventOptions,
            ExitGames.Client.Photon.SendOptions sendOptions)
        {
            if (raiseEventOptions.Receivers == Realtime.ReceiverGroup.All)
            {
                NetworkingClient.Receive(new ExitGames.Client.Photon.EventData { Code = eventCode, CustomData = eventContent });
            }

            return true;
        }

        // The prefab's instance: a networked GameObject named as Unity names a clone of the prefab.
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation)
        {
            GameObject instance = new GameObject(prefabName.Substring(prefabName.LastIndexOf('/') + 1) + "(Clone)");
            instance.transform.position = position;
            instance.transform.localRotation = rotation;
            instance.AddComponent<PhotonView>();
            return instance;
        }
    }
}
