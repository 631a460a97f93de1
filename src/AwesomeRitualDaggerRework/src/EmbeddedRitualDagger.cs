using Photon.Pun;
using UnityEngine;

namespace AwesomeRitualDaggerRework
{
    internal sealed class EmbeddedRitualDagger
        : MonoBehaviour,
          IInteractible,
          IInteractibleConstant
    {
        private const float PullTime = 3f;

        internal static readonly Vector3
            BackPosition =
                new Vector3(
                    0f,
                    0.08f,
                    -0.14f);

        // Rotate around pi/2.
        internal static readonly Vector3
            BackRotation =
                new Vector3(
                    90f,
                    0f,
                    180f);

        private Character victim;

        private Transform torso;

        private int victimID;

        private string daggerPrefabName;

        private bool requestedPull;

        public bool holdOnFinish => false;

        internal void Initialize(
            Character setVictim,
            string prefabName,
            Transform setTorso)
        {
            victim = setVictim;

            victimID =
                setVictim.photonView.ViewID;

            torso = setTorso;

            daggerPrefabName =
                RitualDaggerPatch
                    .CleanPrefabName(
                        prefabName);

            requestedPull = false;

            ForcePosition();
        }

        private void LateUpdate()
        {
            if (victim == null)
            {
                Object.Destroy(
                    gameObject);

                return;
            }

            if (victim.data.dead)
            {
                RitualDaggerPatch
                    .RemoveEmbeddedDagger(
                        victimID);

                return;
            }

            if (torso == null)
            {
                Bodypart bodypart =
                    victim.GetBodypart(
                        BodypartType.Torso);

                if (bodypart != null)
                {
                    torso =
                        bodypart.transform;
                }
            }

            if (torso == null)
            {
                return;
            }

            ForcePosition();
        }

        private void ForcePosition()
        {
            if (torso == null)
            {
                return;
            }

            if (transform.parent != torso)
            {
                transform.SetParent(
                    torso,
                    false);
            }

            transform.localPosition =
                BackPosition;

            transform.localRotation =
                Quaternion.Euler(
                    BackRotation);
        }

        public Vector3 Center()
        {
            return transform.position;
        }

        public string GetName()
        {
            return "Ritual Dagger";
        }

        public string
            GetInteractionText()
        {
            return
                "Pull Out Ritual Dagger";
        }

        public string
            GetSecondaryInteractionText()
        {
            return "";
        }

        public Transform GetTransform()
        {
            return transform;
        }

        public void HoverEnter()
        {
        }

        public void HoverExit()
        {
        }

        public bool IsInteractible(
            Character interactor)
        {
            if (requestedPull)
            {
                return false;
            }

            if (victim == null)
            {
                return false;
            }

            if (victim.data.dead)
            {
                return false;
            }

            if (interactor == null)
            {
                return false;
            }

            if (interactor.data.dead)
            {
                return false;
            }

            // Victim cannot pull her own dagger.
            if (interactor.photonView.ViewID
                == victimID)
            {
                return false;
            }

            return true;
        }

        public bool IsPrimaryInteractible(
            Character interactor)
        {
            return IsInteractible(
                interactor);
        }

        public bool
            IsSecondaryInteractible(
                Character interactor)
        {
            return false;
        }

        public void Interact(
            Character interactor)
        {
        }

        public bool
            IsConstantlyInteractable(
                Character interactor)
        {
            return IsInteractible(
                interactor);
        }

        public float GetInteractTime(
            Character interactor)
        {
            return PullTime;
        }

        public void
            Interact_CastFinished(
                Character interactor)
        {
            if (!IsInteractible(
                    interactor))
            {
                return;
            }

            if (requestedPull)
            {
                return;
            }

            requestedPull = true;

            Plugin.Log.LogInfo(
                "[DAGGER] Pull hold finished | " +
                $"victim={victimID} " +
                $"puller={interactor.photonView.ViewID}");

            DaggerNetwork.RequestPull(
                victimID,
                interactor.photonView.ViewID,
                daggerPrefabName);
        }

        internal void
            ResetPullRequest()
        {
            requestedPull = false;
        }

        public void
            CancelCast(
                Character interactor)
        {
        }

        public void
            ReleaseInteract(
                Character interactor)
        {
        }
    }
}
