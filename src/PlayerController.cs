/*
 * A Photon PUN first-person player. Every instance checks photonView.IsMine, so only the owning
 * client reads input, moves the rigidbody and drives the HUD, while remote copies have their
 * camera disabled. Update turns input into intent flags (jump, lunge, sprint, aim, swing) through
 * updateLook and updateMovement, and FixedUpdate consumes those flags to apply forces, velocity
 * changes, FOV easing and weapon bob. Grappling goes through the startSwing and stopSwing RPCs,
 * whose bodies run only on the owner and add or remove a SpringJoint; LateUpdate broadcasts
 * drawRope each frame. takeDamage is an RPC that lowers health, remembers the last attacker and,
 * at zero health, asks Manager to respawn, records stats and destroys the networked object.
 */
using UnityEngine.UI;
using UnityEngine;
using Photon.Pun;
using TMPro;

namespace Com.Norvotec.BioRunner
{
    public class PlayerController : MonoBehaviourPunCallbacks
    {
        /// <summary>
        /// Set in FixedUpdate from the raw vertical axis and read by the sprint check in Update, so
        /// sprint state follows the last physics step.
        /// </summary>
        private bool isMovingForward = false;
        private bool _isMovingBackward = false;
        /// <summary>
        /// Written only in FixedUpdate by a 0.1-unit downward raycast from groundDetector against
        /// the ground mask; Update reads the most recent value.
        /// </summary>
        private bool isGrounded = false;
        /// <summary>
        /// A one-shot request: updateMovement sets it and the next FixedUpdate applies the force
        /// and clears it.
        /// </summary>
        private bool isJumping = false;
        private bool isSprinting = false;
        /// <summary>
        /// Cleared only by resetLunge. While it stays true, every FixedUpdate adds another forward
        /// impulse, restarts the cooldown and schedules another resetLunge.
        /// </summary>
        private bool isLunging = false;
        private bool isAiming = false;
        private bool isAlive = true;
        private bool isSwinging = false;

        private Manager manager;

        private Controls _controls;

        // speed
        public float movementSpeed;
        /// <summary>
        /// Sprint speed is movementSpeed times this, so a movementSpeed of 10 sprints at 15.
        /// </summary>
        private float SPRINT_MULTIPLIER = 1.5f;
        private float CROUCH_MULTIPLIER = 0.8f;
        private float currentSpeed;

        // lunge
        public float _lungeForce = 10f;
        public float _lungeSpeed = 400f;
        public float _lungeDuration = 0.1f;
        public float _lungeCooldown = 2.5f;
        /// <summary>
        /// Counts down by frame time in updateMovement; a new lunge is allowed only once it reaches
        /// zero or below.
        /// </summary>
        public float _lungeCooldownTimer;
        private float groundedCooldown = 0f;
        /// <summary>
        /// Re-armed whenever the player is grounded and consumed by one air jump.
        /// </summary>
        private bool canDoubleJump = false;

        // jump
        private float jumpForce;
        private float jumpCounter;
        /// <summary>
        /// jumpForce switches between these two values; with both at 900, sprinting does not change
        /// jump height.
        /// </summary>
        private float DEFAULT_JUMP_FORCE = 900f;
        private float SPRINT_JUMP_FORCE = 900f;

        // head bob
        private float movementCounter;
        private float idleCounter;
        private float sprintingCounter;

        // look
        public Camera povCam;
        public GameObject cameraParent;
        public Transform povCamTransform;
        /// <summary>
        /// Degrees per unit of mouse axis per second. An axis value of 1 at 60 fps turns 80/60,
        /// about 1.33 degrees, in that frame.
        /// </summary>
        private float mouseSens = 80f;
        /// <summary>
        /// The camera's starting local rotation, used as the reference point for the pitch limit in
        /// updateLook.
        /// </summary>
        private Quaternion povCamCenter;
        private float baseFOV;
        public float _maxHealth = 100f;
        private float AIM_FOV_MULTIPLIER = 0.8f;
        private float SPRINT_FOV_MULTIPLIER = 1.2f;
        
        private float MAX_ANGLE = 85f;

        // movement
        public LayerMask ground;
        public Transform groundDetector;
        public Transform player;
        private Rigidbody rig;

        // health
        private float _currentHealth;
        private Transform _healthBarUI;

        // ammo counter
        private TextMeshProUGUI _uiAmmoCount;
        private TextMeshProUGUI _uiMagSize;
        private TextMeshProUGUI _uiFireMode;

        // grapple
        private LineRenderer lineRenderer;
        private Vector3 grapplePoint;
        public LayerMask Grappleable;
        public Transform releasePoint;
        public Transform grappleCamera;
        /// <summary>
        /// Grapple raycast range in world units.
        /// </summary>
        private float MAX_DISTANCE = 20f;
        private SpringJoint joint;
        public float _swingSpeed = 500f;
        /// <summary>
        /// Horizontal speed cap while airborne; _maxSpeedSwingSpeed replaces it while a rope is
        /// attached.
        /// </summary>
        private float _maxSpeedAirSpeed = 15f;
        private float _maxSpeedSwingSpeed = 25f;
        /// <summary>
        /// An extra air jump that a grapple can grant. Any jump clears it, and so does the landing
        /// that re-arms canDoubleJump.
        /// </summary>
        private bool _grappleJump = true;
        private float _grappleTimer = 0f;
        /// <summary>
        /// Seconds before a new grapple may start; the timer is set only after a grapple actually
        /// connects.
        /// </summary>
        private float _grappleCooldown = 1f;
        /// <summary>
        /// Grapples made since last touching ground; landing resets it to zero.
        /// </summary>
        private int _consecutiveGrapples = 0;

        // kill-feed stuff
        public int lastHit = -1;

        #region weapon shit
        public Transform weapon;
        public Transform weaponParent;
        public Transform _uiCrosshair;
        private Vector3 targetWeaponBobPosition;
        private Vector3 weaponParentOrigin;
        private Weapon _weaponScript;
        #endregion
        #region indicators
        public GameObject _damageNumbers;
        #endregion
        /// <summary>
        /// Captures the rest references (baseFOV, povCamCenter, weaponParentOrigin) from the scene
        /// before any movement changes them. HUD objects are looked up by path only for the owner,
        /// because updateHealthBar and refreshAmmo use them and only owner code calls them.
        /// </summary>
        void Start()
        {
            manager = GameObject.Find("Manager").GetComponent<Manager>();
            _weaponScript = GetComponent<Weapon>();
            _controls = Controls.Instance;
            // Leaves a single active camera per client: the local player's own.
            cameraParent.SetActive(photonView.IsMine);

            if (!photonView.IsMine)
            {
                gameObject.layer = 12;
            }
            baseFOV = povCam.fieldOfView;
            povCamCenter = povCamTransform.localRotation;
            rig = GetComponent<Rigidbody>();
            Cursor.lockState = CursorLockMode.Locked;

            currentSpeed = movementSpeed;
            jumpForce = DEFAULT_JUMP_FORCE;

            weaponParentOrigin = weaponParent.localPosition;

            // Health is initialised on every copy, but only the owner's copy ever changes it.
            _currentHealth = _maxHealth;
            if (photonView.IsMine)
            {
                _healthBarUI = GameObject.Find("HUD/Health/HealthBar").transform;
                _uiAmmoCount = GameObject.Find("Ammo/AmmoCount").GetComponent<TextMeshProUGUI>();
                _uiMagSize = GameObject.Find("Ammo/MagSize").GetComponent<TextMeshProUGUI>();
                _uiFireMode = GameObject.Find("Ammo/FireMode").GetComponent<TextMeshProUGUI>();
                _uiCrosshair = GameObject.Find("HUD").transform.Find("Crosshair");
                updateHealthBar();
            }
            

            // grapple
            lineRenderer = GetComponent<LineRenderer>();
        }
        /// <summary>
        /// updateLook runs before updateMovement so that the sprint check sees this frame's
        /// isAiming.
        /// </summary>
        void Update()
        {
            if (photonView.IsMine)
            {
                // Deals 25 damage with attacker -1, so it never credits a kill.
                if (Input.GetKeyDown(KeyCode.U))
                    takeDamage(-1, 25f, false);

                if (Input.GetKeyDown(KeyCode.P))
                {
                    manager.spawnEnemy();
                }

                updateLook();

                updateMovement();

                updateHealthBar();

                _weaponScript.refreshAmmo(_uiAmmoCount, _uiMagSize, _uiFireMode);

                // failsafe
                if(player.transform.position.y < -5)
                {
                    takeDamage(-1, _maxHealth, false);
                }

                // when aiming, disable crosshair
                if (isAiming)
                {
                    _uiCrosshair.gameObject.SetActive(false);
                }
                else
                {
                    _uiCrosshair.gameObject.SetActive(true);
                }

            }
        }
        /// <summary>
        /// drawRope is sent to every client, but it returns early wherever joint is unset, and
        /// joint is created only on the owning instance.
        /// </summary>
        private void LateUpdate()
        {
            
            if (photonView.IsMine)
            {
                photonView.RPC("drawRope", RpcTarget.All);
            }
        }
        private void FixedUpdate()
        {
            if (photonView.IsMine)
            {
                if (isAlive)
                {
                    float xMov = Input.GetAxisRaw("Horizontal");
                    float zMov = Input.GetAxisRaw("Vertical");

                    // Ground is checked only 0.1 units below groundDetector, so the detector must
                    // sit at the feet.
                    isGrounded = Physics.Raycast(groundDetector.position, Vector3.down, 0.1f, ground);

                    
                    // calculating directional movement
                    if (zMov == 1)
                    {
                        isMovingForward = true;
                        _isMovingBackward = false;
                    }
                    else if (zMov == -1)
                    {
                        isMovingForward = false;
                        _isMovingBackward = true;
                    }
                    else
                    {
                        isMovingForward = false;
                        _isMovingBackward = false;
                    }

                    #region jumping
                    if (isJumping)
                    {
                        // Clearing vertical velocity first makes every jump the same height: a
                        // fall at -8 m/s is cancelled before the 900 force is applied.
                        Vector3 jumpVelocity = rig.velocity;
                        jumpVelocity.y = 0f;
                        rig.velocity = jumpVelocity;

                        rig.AddForce(Vector3.up * jumpForce);

                        // Any jump, grounded or in the air, uses up the grapple jump.
                        if (_grappleJump)
                        {
                            _grappleJump = false;
                        }

                        isJumping = false;
                    }
                    #endregion
                    
                    #region lunge
                    if (isLunging)
                    {
                        _lungeCooldownTimer = _lungeCooldown;
                        
                        // The impulse follows the camera's full forward vector, pitch included, so
                        // looking up lunges upward.
                        Vector3 lungeDirection = povCamTransform.forward * _lungeForce;
                        rig.AddForce(lungeDirection, ForceMode.Impulse);

                        Invoke(nameof(resetLunge), _lungeDuration);
                    }
                    #endregion

                    #region movement
                    float speed = currentSpeed;

                    // adjust fov when sprinting
                    if (!isSprinting && isGrounded)
                    {
                        if (isAiming)
                        {
                            povCam.fieldOfView = Mathf.Lerp(povCam.fieldOfView, baseFOV * _weaponScript._weaponData._adsFOVMultiplier, Time.deltaTime * 8f);
                        }
                        else
                        {
                            povCam.fieldOfView = Mathf.Lerp(povCam.fieldOfView, baseFOV, Time.deltaTime * 8f);
                        } 
                    }
                    else
                    {
                        povCam.fieldOfView = Mathf.Lerp(povCam.fieldOfView, baseFOV * SPRINT_FOV_MULTIPLIER, Time.deltaTime * 8f);
                    }

                    // applying head bobbing
                    if(!isAiming && !isLunging && isGrounded) {

                        if (isSprinting)
                        {
                            // The bob offset is computed from the current counter before it
                            // advances. Counters advance at 5x when sprinting, 3x when walking and
                            // 1x when idle, giving faster bob cycles at higher speeds.
                            headBob(sprintingCounter, 0.035f, 0.035f);
                            sprintingCounter += Time.deltaTime * 5f;
                            weaponParent.localPosition = Vector3.Lerp(weaponParent.localPosition, targetWeaponBobPosition, Time.deltaTime * 10f);
                        }
                        else if (xMov == 0 && zMov == 0)
                        {
                            headBob(idleCounter, 0.025f, 0.025f);
                            idleCounter += Time.deltaTime;
                            weaponParent.localPosition = Vector3.Lerp(weaponParent.localPosition, targetWeaponBobPosition, Time.deltaTime * 2f);
                        }
                        else
                        {
                            headBob(movementCounter, 0.03f, 0.03f);
                            movementCounter += Time.deltaTime * 3f;
                            weaponParent.localPosition = Vector3.Lerp(weaponParent.localPosition, targetWeaponBobPosition, Time.deltaTime * 6f);
                        }
                    }
                    else
                    {
                        weaponParent.localPosition = Vector3.Lerp(weaponParent.localPosition, weaponParentOrigin, Time.deltaTime * 6f);
                    }

                    

                    // calculating directional movement
                    Vector3 tempVect = new Vector3(xMov, 0, zMov);
                    // Normalising keeps diagonals from being faster: input (1,0,1) becomes about
                    // (0.71,0,0.71).
                    tempVect.Normalize();

                    // moving
                    Vector3 tempMove = transform.TransformDirection(tempVect) * speed * Time.deltaTime;

                    // Swing speed replaces walking speed here, but tempMove is used only in the
                    // grounded branch below.
                    if (isSwinging) tempMove = transform.TransformDirection(tempVect) * _swingSpeed * Time.deltaTime;

                    // Carrying the current vertical velocity over keeps gravity and jumps intact
                    // when the grounded branch blends velocity.
                    tempMove.y = rig.velocity.y;

                    // During a lunge velocity is left untouched, so the impulse carries the
                    // player.
                    if (isLunging)
                    {
                        // retain momentum
                    }
                    else if (xMov != 0 || zMov != 0)
                    {
                        if (isGrounded)
                        {
                            // On the ground velocity is blended toward the target by deltaTime*15,
                            // about 0.3 of the gap per step at a 0.02 s physics step.
                            rig.velocity = Vector3.Lerp(rig.velocity, tempMove, Time.deltaTime * 15f);
                        }
                        else
                        {
                            // In the air a constant force of 30 is pushed along the unnormalised
                            // input direction, and the speed caps below apply.
                            rig.AddForce(transform.TransformDirection(new Vector3(xMov, 0, zMov)) * 30, ForceMode.Force);

                            // roblox speed stuff
                            if (rig.velocity.magnitude > _maxSpeedAirSpeed && !isSwinging)
                            {
                                Vector3 vel = rig.velocity;
                                vel.y = rig.velocity.y;
                                vel = Vector3.ClampMagnitude(new Vector3(vel.x, 0, vel.z), _maxSpeedAirSpeed);
                                vel.y = rig.velocity.y;
                                rig.velocity = vel;
                            }
                            else if (rig.velocity.magnitude > _maxSpeedSwingSpeed && isSwinging)
                            {
                                Vector3 vel = rig.velocity;
                                vel.y = rig.velocity.y;
                                vel = Vector3.ClampMagnitude(new Vector3(vel.x, 0, vel.z), _maxSpeedSwingSpeed);
                                vel.y = rig.velocity.y;
                                rig.velocity = vel;
                            }
                        }
                    }
                    else
                    {   
                        if(isGrounded)
                        {
                            // With no input on the ground, velocity decays toward zero; airborne
                            // momentum is kept.
                            rig.velocity = Vector3.Lerp(rig.velocity, Vector3.zero, Time.deltaTime * 4f);
                        }
                    }
                    #endregion

                    // decrement grapple cooldown
                    if(_grappleTimer > 0) _grappleTimer -= Time.deltaTime;
                }
            }
        }
        /// <summary>
        /// Yaw turns the whole player body and pitch turns only the camera. A pitch step that would
        /// move the camera 85 degrees or more from its starting rotation is dropped entirely rather
        /// than clamped, so fast mouse motion can stop slightly short of the limit. The weapon then
        /// copies the camera's world pitch and yaw while keeping its own roll.
        /// </summary>
        private void updateLook()
        {
            // horizontal look
            float inputH = Input.GetAxis("Mouse X") * mouseSens * Time.deltaTime;
            Quaternion targetRotationH = Quaternion.AngleAxis(inputH, Vector3.up);
            Quaternion newRotationH = player.localRotation * targetRotationH;

            // vertical look
            float inputV = Input.GetAxis("Mouse Y") * mouseSens * Time.deltaTime;
            Quaternion targetRotationV = Quaternion.AngleAxis(inputV, -Vector3.right);
            Quaternion newRotationV = povCamTransform.localRotation * targetRotationV;

            // applying horizontal component
            player.localRotation = newRotationH;

            // restricting vertical rotation to 85 degrees

            if (Quaternion.Angle(povCamCenter, newRotationV) < MAX_ANGLE)
            {
                // applying vertical component
                povCamTransform.localRotation = newRotationV;
            }

            // updating weapon
            weapon.rotation = Quaternion.Euler
            (
                povCamTransform.rotation.eulerAngles.x,
                povCamTransform.rotation.eulerAngles.y,
                weapon.rotation.eulerAngles.z
            );

            // scoping
            if (Input.GetKey(Controls.aimDownSightKey))
            {
                isAiming = true;
            }
            else
            {
                isAiming = false;
            }
        }
        /// <summary>
        /// Turns this frame's key input into the flags that FixedUpdate acts on; nothing here
        /// applies physics directly.
        /// </summary>
        private void updateMovement()
        {
            if (isAlive)
            {
                #region variables
                bool jumpInput = Input.GetKeyDown(Controls.jumpKey);
                bool sprintInput = Input.GetKey(Controls.sprintKey);
                bool lungeInput = Input.GetKeyDown(Controls.lungeKey);
                bool swingInput = Input.GetKeyDown(Controls.swingKey);
        
                bool fireInput = Input.GetKey(Controls.fireKey);
                #endregion

                #region jumping & doubling jump
                // Landing re-arms the double jump and resets grapple state, but only on the frame
                // canDoubleJump was still false.
                if (isGrounded && !canDoubleJump)
                {
                    canDoubleJump = true;
                    _consecutiveGrapples = 0;
                    _grappleJump = false;
                }

                // Jump precedence is ground, then double jump, then grapple jump; none are allowed
                // while attached to a rope.
                if (jumpInput && !isSwinging)
                {
                    if (isGrounded)
                    {
                        isJumping = true;
                    }
                    else if (canDoubleJump)
                    {
                        canDoubleJump = false;
                        isJumping = true;
                    }
                    else if (_grappleJump)
                    {
                        canDoubleJump = false;
                        _grappleJump = false;
                        isJumping = true;
                    }
                }
                #endregion
                #region lunging
                // A lunge needs the cooldown expired and no rope attached. FixedUpdate keeps
                // resetting the timer while the lunge lasts, so the countdown effectively starts
                // after it ends.
                if(lungeInput && _lungeCooldownTimer <= 0f && !isSwinging)
                {
                    isLunging = true;
                    currentSpeed = _lungeSpeed;
                }
                if(_lungeCooldownTimer > 0f)
                {
                    _lungeCooldownTimer -= Time.deltaTime;
                }
                #endregion

                // Speed, sprint and grapple handling is skipped while lunging, so a grapple cannot
                // start or end mid-lunge.
                if (!isLunging)
                {
                    #region default movement
                    if (!isSprinting)
                    {
                        currentSpeed = movementSpeed;
                        jumpForce = DEFAULT_JUMP_FORCE;
                    }
                    #endregion
                    #region sprinting
                    // Sprinting needs forward input, ground contact, no aiming and no fire key
                    // held; fireInput is used only here.
                    if (sprintInput && isMovingForward && isGrounded && !isAiming && !fireInput)
                    {
                        isAiming = false;
                        currentSpeed = movementSpeed * SPRINT_MULTIPLIER;
                        jumpForce = SPRINT_JUMP_FORCE;
                        isSprinting = true;
                    }
                    else
                    {
                        currentSpeed = movementSpeed;
                        jumpForce = DEFAULT_JUMP_FORCE;
                        isSprinting = false;
                    }
                    #endregion

                    #region swinging
                    if (swingInput && !isSwinging)
                    {
                        if (_grappleTimer <= 0f)
                        {
                            // Sent to all clients, but only the owner's copy raycasts and builds
                            // the joint; a grapple that misses consumes no cooldown.
                            photonView.RPC("startSwing", RpcTarget.All);
                        }
                    }
                    else if (swingInput && isSwinging)
                    {
                        photonView.RPC("stopSwing", RpcTarget.All);

                        // if the player just swung once, they are allowed to double jump
                        if (_consecutiveGrapples == 1)
                        {
                            canDoubleJump = false;
                            _grappleJump = true;
                        }
                    }
                    #endregion
                }
            }
        }
        /// <summary>
        /// Traces a figure-eight: x follows cos(z) and y follows sin(2z), so vertical bob cycles
        /// twice per horizontal sweep. At z = 0 the offset is (xIntensity, 0).
        /// </summary>
        private void headBob(float z, float xIntensity, float yIntensity)
        {
            
            targetWeaponBobPosition = weaponParentOrigin + new Vector3(Mathf.Cos(z) * xIntensity, Mathf.Sin(z * 2) * yIntensity, 0);
        }
        /// <summary>
        /// Called through Invoke after _lungeDuration. Each loop pass scales velocity by (1 -
        /// 4*deltaTime) within this single call, so with deltaTime 0.02 a speed of 20 takes nine
        /// passes to fall to 10 or below.
        /// </summary>
        private void resetLunge()
        {
            isLunging = false;
            currentSpeed = movementSpeed;
            while (rig.velocity.magnitude > 10)
            {
                rig.velocity = Vector3.Lerp(rig.velocity, Vector3.zero, Time.deltaTime * 4f);
            }
            
        }
        /// <summary>
        /// Eases the bar's x scale toward health over max health, for example 75/100 gives 0.75. It
        /// needs _healthBarUI, which only the owner assigns.
        /// </summary>
        private void updateHealthBar()
        {
            float healthRatio = _currentHealth / _maxHealth;
            _healthBarUI.localScale = Vector3.Lerp(_healthBarUI.localScale, new Vector3(healthRatio, 1, 1), Time.deltaTime * 8f);
        }
        /// <summary>
        /// An RPC whose effect happens only on the owning copy. player is an attacker's actor
        /// number, or -1 for damage with no attacker. On death, the respawn is requested and the
        /// stats are sent before the object is destroyed across the network. The kill goes to
        /// lastHit, which equals player at that point because it was just stored.
        /// </summary>
        [PunRPC]
        public void takeDamage(int player, float damage, bool critical)
        {
            if (photonView.IsMine)
            {
                _currentHealth -= damage;
                updateHealthBar();
                // if someone else is trying to hurt me
                if (player > -1)
                {
                    // store the last person to hit me
                    lastHit = player;
                }
                if (_currentHealth <= 0f)
                {
                    manager.spawnPlayer();
                    manager.ChangeStatsSend(PhotonNetwork.LocalPlayer.ActorNumber, StatTypes.deaths, 1);

                    if(player >= 0)
                    {
                        manager.ChangeStatsSend(lastHit, StatTypes.kills, 1);
                    }
                    lastHit = -1;

                    PhotonNetwork.Destroy(gameObject);
                }
                
            }
            
        }
        /// <summary>
        /// Raycasts up to 20 units along grappleCamera against the Grappleable mask. With no
        /// connected body, the joint's connectedAnchor is a world-space point. The rope limits come
        /// from the starting distance: a hit 10 units away keeps the player between 2.5 and 8
        /// units, so the spring immediately pulls them in toward 8.
        /// </summary>
        [PunRPC]
        void startSwing()
        {
            if (photonView.IsMine)
            {
                RaycastHit hit;
                if (Physics.Raycast(grappleCamera.position, grappleCamera.forward, out hit, MAX_DISTANCE, Grappleable))
                {
                    isSwinging = true;
                    _grappleJump = true;
                    grapplePoint = hit.point;

                    joint = player.gameObject.AddComponent<SpringJoint>();
                    joint.autoConfigureConnectedAnchor = false;
                    joint.connectedAnchor = grapplePoint;

                    float distanceFromPoint = Vector3.Distance(player.position, grapplePoint);

                    joint.maxDistance = distanceFromPoint * 0.8f;
                    joint.minDistance = distanceFromPoint * 0.25f;

                    joint.spring = 10f;
                    joint.damper = 5f;
                    joint.massScale = 4f;

                    // Two points switch the rope line on; drawRope fills in their positions each
                    // frame.
                    lineRenderer.positionCount = 2;

                    _consecutiveGrapples++;
                    _grappleTimer = _grappleCooldown;
                }
            }
        }
        /// <summary>
        /// Clears the swing flag, hides the rope line and removes the runtime joint, so drawRope
        /// stops updating once joint is gone.
        /// </summary>
        [PunRPC]
        void stopSwing()
        {
            if (photonView.IsMine)
            {
                isSwinging = false;

                lineRenderer.positionCount = 0;
                Destroy(joint);
            }
        }
        /// <summary>
        /// The endpoints are refreshed every frame because releasePoint moves with the player while
        /// grapplePoint stays fixed.
        /// </summary>
        [PunRPC]
        void drawRope()
        {
            if (!joint) return;
            
            lineRenderer.SetPosition(0, releasePoint.position);
            lineRenderer.SetPosition(1, grapplePoint);
        }
    }
}
