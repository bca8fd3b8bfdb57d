/*
 * Gives an enemy health that Start sets to _maxHealth and each enemyTakeDamage RPC lowers; at zero
 * or below, the enemy is destroyed over the network.
 */
using Photon.Pun;
using UnityEngine;

namespace Com.Norvotec.BioRunner
{
    public class Enemy : MonoBehaviourPunCallbacks
    {
        public float _maxHealth = 100f;
        private float _currentHealth;

        void Start()
        {
            _currentHealth = _maxHealth;
        }
        [PunRPC]
        public void enemyTakeDamage(float damage, bool critical)
        {
            _currentHealth -= damage;
            if (_currentHealth <= 0f)
            {
                PhotonNetwork.Destroy(gameObject);
            }
        }
    }
}
