/*
 * Drives the owning player's weapon: key presses equip a loadout slot, aim, fire and reload, and
 * equip and fire are sent as Photon RPCs so every client spawns the model and plays the shot.
 * Start must first initialise the guns and broadcast slot 0, because Update, FixedUpdate and fire
 * all read loadout[currentIndex] and currentWeapon. The shared state is currentFireRate, which
 * gates firing; _targetRotation and _currentRotation, which feed the recoil camera in FixedUpdate;
 * and the hit-marker colour and timer. fire runs on every client, but only the owner sends damage
 * RPCs and shows the hit marker.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using Com.Norvotec.BioRunner;
using System;
using TMPro;
using UnityEngine.UI;
using ExitGames.Client.Photon;

namespace Com.Norvotec.BioRunner
{
    public class Weapon : MonoBehaviourPunCallbacks
    {

        public Gun[] loadout;
        public Transform weaponParent;
        public GameObject bulletHolePrefab;
        public LayerMask _shootableLayer, _playerLayer;
        /// <summary>
        /// Starts at -1 and gets a real slot index only when the equip RPC runs.
        /// </summary>
        public int currentIndex = -1;
        private GameObject currentWeapon = null;
        /// <summary>
        /// Shot cooldown: fire sets it to 100 minus the gun's fireRate, and Update counts it down
        /// by 100 per second, so fireRate 90 gives 10 units, which is 0.1 s between shots.
        /// </summary>
        private float currentFireRate;
        private const float LOWER_WEAPON_SPEED = 2f;

        // Controlling damage on distance
        float _mediumRangeMultiplier = 0.8f;
        /// <summary>
        /// Applied in fire: a 40-damage hit becomes 32 in the medium band and 24 past the
        /// long-range distance.
        /// </summary>
        float _longRangeMultiplier = 0.6f;
        float _mousePull = 0;

        // Adding a HitMark
        private Image _hitMarkerImage;
        /// <summary>
        /// Seconds the hit marker stays fully white before Update starts fading it.
        /// </summary>
        private float _hitMarkerWait;

        // Audio
        public AudioSource sfx;
        public AudioClip _hitMarkerClip;

        // OPT
        public Gun _weaponData;

        // Camera
        public Camera cam;
        public float _adsPOVMultiplier;
        private Transform _recoilCamera;
        private Transform _povCam;
        private Vector3 _currentRotation;
        /// <summary>
        /// Recoil aim point set by recoil(); FixedUpdate eases it back to zero while
        /// _currentRotation chases it.
        /// </summary>
        private Vector3 _targetRotation;
        private Vector3 _lastRotation;
        private float mouseSens;
        Quaternion _recoilCamCenter;
        private const float MAX_ANGLE = 85f;
        private Quaternion _deltaY;
        private Vector3 _newReturn;

        // Others
        bool isAiming = false, _isReloading = false, _critical = false;
        bool _isFiring = false;
        bool _spectateWeapon = false;
        bool _recoilReset = false;

        void Start() 
        {   
            // Only the owner prepares ammo and broadcasts the first equip, so remote copies get
            // their model from that RPC instead of equipping on their own.
            if (photonView.IsMine)
            {
                foreach (Gun g in loadout) g.initialise();
                photonView.RPC("equip", RpcTarget.All, 0);
            }

            // Every client looks up these HUD and camera objects by path, so a renamed hierarchy
            // makes the lookups fail here.
            _hitMarkerImage = GameObject.Find("HUD/HitMarker/hmImage").GetComponent<Image>();
            _hitMarkerImage.color = Color.clear;
            
            _recoilCamera = transform.Find("Cameras/CameraRotation/CameraRecoil");
            _recoilCamCenter = _recoilCamera.localRotation;
            mouseSens = 80;

            _povCam = transform.Find("Cameras/CameraRotation/CameraRecoil/POVCamera");
        }
        
        void Update()
        {
            // The else-if chain handles at most one slot change per frame; slot 1 wins if several
            // keys go down together.
            if (photonView.IsMine)
            {
                // Equipping weapons
                if (Input.GetKeyDown(Controls.equipWeapon1)) {
                    photonView.RPC("equip", RpcTarget.All, 0);
                } else if (Input.GetKeyDown(Controls.equipWeapon2)) {
                    photonView.RPC("equip", RpcTarget.All, 1);
                } else if (Input.GetKeyDown(Controls.equipWeapon3)) {
                    photonView.RPC("equip", RpcTarget.All, 2);
                }
            }
            
            if (photonView.IsMine && currentWeapon != null)  
            {
                // Aiming
                aim();
				
				// Firing
				if(Input.GetKey(Controls.fireKey) && !_spectateWeapon && !_isReloading)
				{
                    _isFiring = true;
                    // A shot goes out only when the cooldown has run out and the gun reports it
                    // can fire; with an empty gun, _isFiring is cleared so the spectate pose in
                    // aim() is not frozen.
                    if (currentFireRate <= 0) 
                    {
                        if (loadout[currentIndex].canFire())
                        {
                            photonView.RPC("fire", RpcTarget.All);
                        } 
                        else 
                        {
                            _isFiring = false;
                        }
                    }
                }
                else
                {
                    _isFiring = false;
                }
                
                // Reloading
                if(Input.GetKeyDown(Controls.reloadKey)&& !_isReloading)
                {
                    // Started by name so that equip can stop it by name with StopCoroutine.
                    StartCoroutine("reloadWeapon");
                }
                
                // Counting happens only on the owner, because only the owner decides when to send
                // fire.
                if (currentFireRate > 0) currentFireRate -= Time.deltaTime * 100;
            }

            // Weapon Sway
            if (currentWeapon != null) currentWeapon.transform.localPosition = Vector3.Lerp(currentWeapon.transform.localPosition, Vector3.zero, Time.deltaTime * loadout[currentIndex]._returnSpeed *2);
            
            if (photonView.IsMine)
            {
                _weaponData = loadout[currentIndex];
                
                // Refreshes HitMarker Opacity after shooting
                if (_hitMarkerWait > 0)
                {
                    _hitMarkerWait -= Time.deltaTime;
                }
                else
                {   
                    // After the 0.1 s hold, the colour moves about 6 × deltaTime of the way to
                    // clear each frame, so the fade is smooth and frame-rate dependent.
                    _hitMarkerImage.color = Color.Lerp(_hitMarkerImage.color, Color.clear, Time.deltaTime * 6f);
                }
            }
        }

        public void FixedUpdate()
        {
            if (photonView.IsMine && currentWeapon != null)
            {
			    // Camera Recoil
                _targetRotation = Vector3.Slerp(_targetRotation, Vector3.zero, loadout[currentIndex]._returnSpeed * Time.fixedDeltaTime);
                // Two-stage smoothing: the target decays toward zero at the gun's return speed,
                // and the applied rotation follows the target more slowly, which gives a kick that
                // rises and then settles.
                _currentRotation = Vector3.Slerp(_currentRotation, _targetRotation, Time.fixedDeltaTime);

                // Each axis is limited to ±85 degrees, so large recoil values can't flip the
                // camera.
                Vector3 clampValue = new Vector3(Mathf.Clamp(_currentRotation.x, -MAX_ANGLE, MAX_ANGLE), 
                                                    Mathf.Clamp(_currentRotation.y, -MAX_ANGLE, MAX_ANGLE), 
                                                    Mathf.Clamp(_currentRotation.z, -MAX_ANGLE, MAX_ANGLE));

                _recoilCamera.localRotation = Quaternion.Euler(clampValue);        
            }
        }

        // RPC Methods
        [PunRPC]
        void equip(int loadoutIndex)
        {
            // Out-of-range or missing loadouts are ignored, so a bad slot key leaves the current
            // weapon in place.
            if (loadout == null || loadoutIndex < 0 || loadoutIndex >= loadout.Length) return;

            if (currentWeapon != null)
            {
                // Stopping the coroutine skips the line that clears _isReloading, so the flag is
                // reset here; otherwise firing would stay blocked.
                if (_isReloading)
                {
                    StopCoroutine("reloadWeapon");
                    _isReloading = false;
                }
                Destroy(currentWeapon);
            }

            currentIndex = loadoutIndex;

            GameObject weapon = Instantiate(loadout[loadoutIndex].prefab, weaponParent.position, weaponParent.rotation, weaponParent);
            weapon.transform.localPosition = Vector3.zero;
            weapon.transform.localEulerAngles = Vector3.zero;
            // Sway needs to know ownership; the assignment assumes every gun prefab has a Sway
            // component.
            weapon.GetComponent<Sway>().isMine = photonView.IsMine;

            currentWeapon = weapon;
        }

        /// <summary>
        /// Hides the model for the reload time and refills ammo only when the wait finishes, so a
        /// reload cut short by a weapon switch gives no ammo.
        /// </summary>
        IEnumerator reloadWeapon()
        { 
            _isReloading = true;
            currentWeapon.SetActive(false);

            // The slot is read again after the wait, which is safe only because equip stops this
            // coroutine before it changes currentIndex.
            yield return new WaitForSeconds(loadout[currentIndex].reloadSpeed);

            loadout[currentIndex].reload();
            currentWeapon.SetActive(true);
            _isReloading = false;
        }

        /// <summary>
        /// Each frame this moves the Anchor child part of the way toward one of the prefab's state
        /// transforms. Aiming down sights wins over spectating, and spectating wins over sprint or
        /// hip. Paths are resolved again every call.
        /// </summary>
        void aim() 
        {
            Transform anchor = currentWeapon.transform.Find("Anchor");
            Transform _ads = currentWeapon.transform.Find("States/ADS");
            Transform _hip = currentWeapon.transform.Find("States/Hip");
            Transform _sprinting = currentWeapon.transform.Find("States/Sprinting");    
            Transform _view = currentWeapon.transform.Find("States/View");

            Transform _design = currentWeapon.transform.Find("Anchor/Design");

            bool _isSprinting = Input.GetKey(Controls.sprintKey);

            if (Input.GetKey(Controls.aimDownSightKey) && !_spectateWeapon)
            {
                isAiming = true;
            }
            else
            {
                isAiming = false;
            }

            // Spectate is checked only while not aiming, so holding both keys always gives the ADS
            // pose.
            if (!isAiming) 
            {
                if (Input.GetKey(Controls.spectateWeapon))
                {
                    _spectateWeapon = true;
                }
                else 
                {
                    _spectateWeapon = false;
                }
                    
                if (!_spectateWeapon) 
                {
                    // Condition for sprinting
                    if (_isSprinting) 
                    {
                        anchor.position = Vector3.Lerp(anchor.position, _sprinting.position, Time.deltaTime * 10f);
                        anchor.rotation = Quaternion.Lerp(anchor.rotation, _sprinting.rotation, Time.deltaTime * 10f);
                    } 
                    else // No sprint and no aiming blends to hip
                    {
                        anchor.position = Vector3.Lerp(anchor.position, _hip.position, Time.deltaTime * 8f);
                        anchor.rotation = Quaternion.Lerp(anchor.rotation, _hip.rotation, Time.deltaTime * 10f);
                    }
                } 
                // Check if player want to spectate weapon
                else if (_spectateWeapon && !_isFiring) 
                {
                    // Reached only while spectating and not firing; if _isFiring is still set,
                    // neither branch runs and the anchor stays where it is.
                    anchor.position = Vector3.Lerp(anchor.position, _view.position, Time.deltaTime * 8f);
                    anchor.rotation = Quaternion.Lerp(anchor.rotation, _view.rotation, Time.deltaTime * 8f);
                }
            } 
            else 
            {
                // Position blends at the gun's adsSpeed while rotation keeps the fixed 10 rate.
                anchor.position = Vector3.Lerp(anchor.position, _ads.position, Time.deltaTime * loadout[currentIndex].adsSpeed);
                anchor.rotation = Quaternion.Lerp(anchor.rotation, _ads.rotation, Time.deltaTime * 10f);
            }
        }

        [PunRPC]
        void fire() 
        {   
            // An RPC can arrive before equip has spawned a model, so the shot is dropped then.
            if (currentWeapon == null) return;
            Transform _povCam = transform.Find("Cameras/CameraRotation/CameraRecoil/POVCamera");
            // Aiming Raycast
            Vector3 _rayOrigin = Input.mousePosition;
            Vector3 _fireRayOrigin = cam.ScreenToWorldPoint(_rayOrigin);
            
            //Muzzle Flash / SFX
            GameObject _flash = currentWeapon.transform.Find("Anchor/FirePoint/MuzzleFlash").gameObject;
            ParticleSystem _muzzleFlash = _flash.GetComponent<ParticleSystem>();
            _muzzleFlash.Simulate(1f);
            _muzzleFlash.Play();

            // The aimed shot keeps the camera's forward with no spread; hip fire replaces it
            // below.
            Vector3 _fireDirection = cam.transform.forward;

            if (!isAiming)
            {   
                // Hip spread picks a point 1000 units ahead, shifts it by up to ±bloom on the up
                // and right axes, and takes the direction from the camera to that point; bloom 10
                // gives at most about 0.57° per axis.
                _fireDirection = _povCam.position + (_povCam.forward.normalized * 1000f);
                _fireDirection += UnityEngine.Random.Range(-loadout[currentIndex].bloom, loadout[currentIndex].bloom) * _povCam.up;
                _fireDirection += UnityEngine.Random.Range(-loadout[currentIndex].bloom, loadout[currentIndex].bloom) * _povCam.right;
                _fireDirection -= _povCam.position;
                _fireDirection.Normalize();
            }

            // Damage
            float _finalDamage = loadout[currentIndex].damage;
            
            // Critical
            _critical = false;
            // Random.Range(0, 100) returns 0–99, so a _critChance of 25 gives a 25% chance; a crit
            // then multiplies damage, for example 40 × 1.5 = 60.
            if (loadout[currentIndex]._critChance != 0)
            {
                int rng = UnityEngine.Random.Range(0, 100);
                if (rng >= 0 && rng < loadout[currentIndex]._critChance)
                {
                    _critical = true;
                }
                float _critMultiplier = loadout[currentIndex]._critMultiplier;
                if (_critical) _finalDamage *= _critMultiplier;
            }
            RaycastHit _hit = new RaycastHit();

            // Only colliders in _shootableLayer within 1000 units count; a miss still plays recoil
            // and sound below.
            if (Physics.Raycast(_fireRayOrigin, _fireDirection, out _hit, 1000f, _shootableLayer))
            {
                #region bullet damage falloff

                // Distance during aiming
                float _shotDistance = Vector3.Distance(_fireRayOrigin, _hit.point);
                Color _rayColor = Color.red;

                // Both bounds are strict; with no hit in the medium band, damage stays unscaled.
                if (_shotDistance > loadout[currentIndex]._mediumRangeDistance && _shotDistance < loadout[currentIndex]._longRangeDistance)
                {
                    _finalDamage *= _mediumRangeMultiplier;
                    _rayColor = Color.yellow;
                }
                
                if (_shotDistance > loadout[currentIndex]._longRangeDistance)
                {
                    _finalDamage *= _longRangeMultiplier;
                    _rayColor = Color.white;
                }
                
                Debug.Log(_finalDamage);
                Debug.DrawLine(_fireRayOrigin, _hit.point, _rayColor, 100f);

                #endregion  
   
                // Layers 12 and 13 get no decal; every other hit surface does.
                if (_hit.collider.transform.gameObject.layer != 12 && _hit.collider.transform.gameObject.layer != 13)
                {
                    // The decal sits 0.001 units off the surface and faces along the normal, then
                    // gets a random spin so repeated holes look different; each is destroyed after
                    // 5 s.
                    GameObject _bulletHoleDecal = Instantiate(bulletHolePrefab, _hit.point + (_hit.normal * 0.001f), Quaternion.identity);
                    _bulletHoleDecal.transform.LookAt(_hit.point + _hit.normal);

                    float randomAngle = UnityEngine.Random.Range(0f, 360f);
                    _bulletHoleDecal.transform.rotation *= Quaternion.Euler(0, 0, randomAngle);
                    
                    Destroy(_bulletHoleDecal, 5f);
                }
                
                // Every client runs fire, but only the shooter's copy sends damage RPCs, so each
                // hit is applied once.
                if (photonView.IsMine) 
                {
                    if (_hit.collider.transform.gameObject.layer == 12)
                    {
                        // takeDamage also receives the shooter's actor number; enemyTakeDamage
                        // below gets only damage and the crit flag.
                        _hit.collider.gameObject.GetPhotonView().RPC("takeDamage", RpcTarget.All, PhotonNetwork.LocalPlayer.ActorNumber, _finalDamage, _critical);
                        _hitMarkerImage.color = Color.white;
                        _hitMarkerWait = 0.1f;
                        
                        sfx.PlayOneShot(_hitMarkerClip);
                    }
                    else if (_hit.collider.transform.gameObject.layer == 13)
                    {
                        _hit.collider.gameObject.GetPhotonView().RPC("enemyTakeDamage", RpcTarget.All, _finalDamage, _critical);
                        _hitMarkerImage.color = Color.white;
                        _hitMarkerWait = 0.1f;

                        sfx.PlayOneShot(_hitMarkerClip);
                    }
                    _critical = false;
                }
            }

            // Weapon Recoil
            recoil();

            // Gunshot Sound
            sfx.clip = loadout[currentIndex]._gunshotAudio;
            sfx.pitch = 1f;
            // Pitch drops to 0.9 when the magazine falls below a third of ammo, for example fewer
            // than 10 of 30.
            if (loadout[currentIndex].getAmmoCount() < loadout[currentIndex].ammo / 3)
            {
                sfx.pitch = 0.9f;
            }
            sfx.Play();

            // Set after every shot on every client, but only the owner's Update reads it to gate
            // fire.
            currentFireRate = 100 - loadout[currentIndex].fireRate;
        }

        /// <summary>
        /// Both branches set the same random camera target and upward kick; aiming only halves the
        /// backward push of the model.
        /// </summary>
        void recoil()
        {
            if (isAiming)
            {
                _targetRotation = new Vector3(loadout[currentIndex].recoilX, 
                                                UnityEngine.Random.Range(-loadout[currentIndex].recoilY, loadout[currentIndex].recoilY),
                                                UnityEngine.Random.Range(-loadout[currentIndex].recoilZ, loadout[currentIndex].recoilZ));  
                currentWeapon.transform.Rotate(-loadout[currentIndex].kickUp, 0, 0);
                currentWeapon.transform.position -= currentWeapon.transform.forward * loadout[currentIndex].kickBack /2;
            }
            else
            {
                _targetRotation = new Vector3(loadout[currentIndex].recoilX, 
                                                UnityEngine.Random.Range(-loadout[currentIndex].recoilY, loadout[currentIndex].recoilY),
                                                UnityEngine.Random.Range(-loadout[currentIndex].recoilZ, loadout[currentIndex].recoilZ));  
                currentWeapon.transform.Rotate(-loadout[currentIndex].kickUp, 0, 0);
                currentWeapon.transform.position -= currentWeapon.transform.forward * loadout[currentIndex].kickBack;
            }
        }

        /// <summary>
        /// The caller supplies the HUD text fields; nothing changes until a weapon is equipped.
        /// </summary>
        public void refreshAmmo(TextMeshProUGUI ammoCount, TextMeshProUGUI magSize, TextMeshProUGUI fireMode)
        {   
            if (currentWeapon == null) return;
            ammoCount.text = loadout[currentIndex].getAmmoCount().ToString();
            magSize.text = loadout[currentIndex].getMagSize().ToString();
            fireMode.text = loadout[currentIndex].getFireMode();
        }
    }
}
