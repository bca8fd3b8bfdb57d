/*
 * Spawns the local player over the network in Start and keeps a table of kills and deaths per
 * actor, which ChangeStatsSend updates on every client through an RPC.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace Com.Norvotec.BioRunner
{
    public enum StatTypes { kills = 0, deaths = 1 }

    public class Manager : MonoBehaviourPunCallbacks
    {
        #region spawning
        public string playerPrefab;
        public Transform playerSpawn;
        public string enemyPrefab;
        public Transform enemySpawn;
        #endregion

        // kills and deaths per actor, indexed by StatTypes
        public Dictionary<int, int[]> playerStats = new Dictionary<int, int[]>();

        void Start()
        {
            spawnPlayer();
        }
        public void spawnPlayer()
        {
            PhotonNetwork.Instantiate(playerPrefab, playerSpawn.position, playerSpawn.rotation);
        }
        public void spawnEnemy()
        {
            PhotonNetwork.Instantiate(enemyPrefab, enemySpawn.position, enemySpawn.rotation);
        }
        public void ChangeStatsSend(int actor, StatTypes stat, int amount)
        {
            // The stat travels as a byte and indexes the array directly when it is received.
            photonView.RPC("ChangeStatsReceive", RpcTarget.All, actor, (byte)stat, amount);
        }
        [PunRPC]
        void ChangeStatsReceive(int actor, byte stat, int amount)
        {
            if (!playerStats.ContainsKey(actor))
            {
                // A new actor gets one zeroed slot per StatTypes value, so ChangeStatsSend(2,
                // StatTypes.deaths, 1) on an empty table gives actor 2 the array {0, 1}.
                playerStats[actor] = new int[2];
            }
            playerStats[actor][stat] += amount;
        }
    }
}
