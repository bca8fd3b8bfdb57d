// Stand-in for the networking library (Photon.Pun, Photon.Realtime, ExitGames.Client.Photon).
// No server and no other machine: this one process is every client. An RPC calls the receiving
// [PunRPC] method on the view's GameObject at once; network objects are made from prefab assets by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        public Player(int actorNumber) => ActorNumber = actorNumber;

        public int ActorNumber { get; }
    }
}

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
    }
}

namespace Photon.Pun
{
    using Photon.Realtime;

    public enum RpcTarget
    {
        All
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PunRPC : Attribute
    {
    }

    public static class PhotonNetwork
    {
        public static Player LocalPlayer { get; } = new Player(1);

        /// <summary>
        /// The group and data arguments are ignored in this stub. PUN passes data on to the new
        /// view's InstantiationData.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            GameObject go = UnityEngine.Object.Instantiate(Engine.asset(prefabName), position, rotation);
            foreach (GameObject g in Engine.hierarchy(go))
            {
                PhotonView view = g.GetComponent<PhotonView>();
                if (view) view.OwnerActorNr = LocalPlayer.ActorNumber;
            }
            return go;
        }

        public static void Destroy(GameObject targetGo) => UnityEngine.Object.Destroy(targetGo);
    }

    public class PhotonView : Component
    {
        public int OwnerActorNr { get; set; }
        public bool IsMine => OwnerActorNr == PhotonNetwork.LocalPlayer.ActorNumber;

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (MonoBehaviour b in gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                MethodInfo m = b.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m != null && m.IsDefined(typeof(PunRPC))) m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, parameters, null);
            }
        }
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public static class PunExtensions
    {
        public static PhotonView GetPhotonView(this GameObject go) => go.GetComponent<PhotonView>();
    }
}
