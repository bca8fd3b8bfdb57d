/*
 * A ScriptableObject asset that holds one weapon's tuning values (damage, range thresholds, fire
 * rate, crits, ADS zoom, audio, recoil, bob and prefab) and a small runtime magazine counter.
 * initialise must run first: it copies ammo into both the live round count and the magazine size.
 * After that, canFire spends one round on each successful call and reload refills to the size
 * captured at initialise. The counter lives on the asset instance, so every piece of code holding
 * the same Gun instance sees one shared count.
 */
using UnityEngine;

namespace Com.Norvotec.BioRunner
{
    [CreateAssetMenu(fileName = "New Gun", menuName = "Gun")]
    public class Gun : ScriptableObject
    {
        #region data
        #region name
        /// <summary>
        /// The new keyword hides UnityEngine.Object.name, so this display name is a separate field
        /// from the asset's object name.
        /// </summary>
        public new string name;
        #endregion
        #region basic stats
        [SerializeField] public float damage;
        [SerializeField] public float _mediumRangeDistance;
        [SerializeField] public float _longRangeDistance;
        [SerializeField] public float fireRate;
        [SerializeField] public float _critChance;
        [SerializeField] public float _critMultiplier;
        [SerializeField] public string _fireMode;

        [SerializeField] public float _adsFOVMultiplier;
        #endregion
        #region audio
        [SerializeField] public AudioClip _gunshotAudio;
        [SerializeField] public float _pitch;
        #endregion
        #region recoil
        [SerializeField] public float recoilX;
        [SerializeField] public float recoilY;
        [SerializeField] public float recoilZ;

        [SerializeField] public float _snap;
        [SerializeField] public float _returnSpeed;
        #endregion
        #region ammo
        /// <summary>
        /// Magazine capacity. It is read only by initialise, so editing it later has no effect on
        /// _magSize until initialise runs again.
        /// </summary>
        [SerializeField] public int ammo;
        [SerializeField] public float reloadSpeed;

        /// <summary>
        /// Not serialized, so this stays zero, and canFire returns false, until initialise is
        /// called.
        /// </summary>
        private int _ammoCount;
        private int _magSize;
        #endregion
        #region graphics
        [SerializeField] public float headShotMultiplier;
        [SerializeField] public float bloom;
        [SerializeField] public float kickUp;
        [SerializeField] public float kickBack;
        [SerializeField] public float adsSpeed;
        [SerializeField] public GameObject prefab;
        #endregion
        #endregion
        public void initialise()
        {
            _ammoCount = ammo;
            _magSize = ammo;
        }
        /// <summary>
        /// Both checks and spends a round, so callers must not decrement again. With ammo 2,
        /// successive calls return true, true, then false.
        /// </summary>
        public bool canFire()
        {
            if (_ammoCount > 0)
            {
                _ammoCount--;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Refills instantly to _magSize; reloadSpeed is not read anywhere in this class.
        /// </summary>
        public void reload()
        {
            _ammoCount = _magSize;
        }
        public int getAmmoCount()
        {
            return _ammoCount;
        }
        public int getMagSize()
        {
            return _magSize;
        }
        public string getFireMode()
        {
            return _fireMode;
        }
    }
}
