/*
 * Builds in code the scene the example runs in: a floor and a grapple wall on their own layers,
 * the HUD hierarchy whose paths Program.print reads, and three guns. It also registers the player
 * and enemy prefabs as assets under the names the Manager spawns, and adds the Manager itself and
 * one remote player. Load starts with Engine.Reset, so each call gives a fresh scene. The guns are
 * built before the player because buildPlayer hands them to its Weapon. The public helpers find
 * the local player, count bullet holes and read private fields for printing.
 */
using System.Linq;
using System.Reflection;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Com.Norvotec.BioRunner
{
    // the engine's part: the scene that the game runs in, built in code; art is left out (empty objects)
    public static class SceneBuilder
    {
        /// <summary>
        /// Masks are built from these layer numbers as 1 &lt;&lt; layer, so GROUND 9 gives mask
        /// 512.
        /// </summary>
        public const int GROUND = 9, GRAPPLEABLE = 10, PLAYER = 11, REMOTE_PLAYER = 12, ENEMY = 13;

        /// <summary>
        /// Set by Load and given to the player prefab's Weapon as its loadout.
        /// </summary>
        public static Gun[] guns;
        public static GameObject remotePlayer;

        public static void Load()
        {
            Engine.Reset();

            #region level
            // walked off in a few seconds to the sides; long enough to walk back into every damage band
            box("Floor", new Vector3(0, -0.5f, 0), new Vector3(16, 1, 40), GROUND);
            // 14.5 m ahead of the spawn: in grapple reach
            box("GrappleWall", new Vector3(0, 5, 15), new Vector3(10, 10, 1), GRAPPLEABLE);
            #endregion

            #region HUD
            // These names must match the paths Program.print looks up: Health/HealthBar,
            // Ammo/AmmoCount, Ammo/MagSize, Ammo/FireMode, Crosshair and HitMarker/hmImage.
            GameObject hud = new GameObject("HUD");
            child(child(hud, "Health"), "HealthBar");
            GameObject ammo = child(hud, "Ammo");
            foreach (string text in new[] { "AmmoCount", "MagSize", "FireMode" })
            {
                child(ammo, text).AddComponent<TextMeshProUGUI>();
            }
            child(hud, "Crosshair");
            child(child(hud, "HitMarker"), "hmImage").AddComponent<Image>();
            #endregion

            #region prefabs
            guns = new[]
            {
                gun("Rifle", 20f, 6f, 12f, 90f, "Auto", 30, 1.5f),
                gun("Pistol", 35f, 5f, 10f, 70f, "Semi", 12, 1f),
                gun("Sniper", 90f, 20f, 40f, 20f, "Bolt", 5, 2.5f)
            };
            // MakeAsset takes the built player out of the scene and registers it as "Player", the
            // name manager.playerPrefab gives, so only instances made from it take part in frames.
            GameObject player = Engine.MakeAsset(buildPlayer());

            GameObject enemy = new GameObject("Enemy") { layer = ENEMY };
            enemy.AddComponent<PhotonView>();
            enemy.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
            enemy.AddComponent<Enemy>();
            Engine.MakeAsset(enemy);
            #endregion

            // The Manager's Start, run in the first frame, spawns the local player at PlayerSpawn.
            GameObject managerObject = new GameObject("Manager");
            managerObject.AddComponent<PhotonView>();
            Manager manager = managerObject.AddComponent<Manager>();
            manager.playerPrefab = "Player";
            // The floor's top is at y 0 (centre -0.5, height 1), so a 2-high player collider
            // centred at y 1 stands on it.
            manager.playerSpawn = child(managerObject, "PlayerSpawn", new Vector3(0, 1, 0)).transform;
            manager.enemyPrefab = "Enemy";
            manager.enemySpawn = child(managerObject, "EnemySpawn", new Vector3(0, 1, 2.5f)).transform;

            // a remote player a few metres ahead, in the line of fire; its owner (actor 2) equips its first gun
            remotePlayer = Object.Instantiate(player, new Vector3(0, 1, 5), Quaternion.Euler(0, 180, 0));
            // Setting the owner to actor 2 marks this copy as another player's, which localPlayer
            // tells apart through photonView.IsMine.
            remotePlayer.GetPhotonView().OwnerActorNr = 2;
            remotePlayer.GetPhotonView().RPC("equip", RpcTarget.All, 0);
        }

        /// <summary>
        /// Returns null when no active PlayerController has a view that IsMine.
        /// </summary>
        public static PlayerController localPlayer() =>
            Object.FindObjectsOfType<PlayerController>().FirstOrDefault(p => p.photonView.IsMine);

        /// <summary>
        /// Instantiate names each copy after the asset "BulletHole" with "(Clone)" appended, and
        /// only active objects are counted.
        /// </summary>
        public static int bulletHoles() =>
            Object.FindObjectsOfType<GameObject>().Count(g => g.name == "BulletHole(Clone)");

        // reads a private field of a game object, for the printed state
        public static T field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        /// <summary>
        /// Nests Cameras &gt; CameraRotation &gt; CameraRecoil &gt; POVCamera, 0.6 above the
        /// player's centre. CameraRotation is the controller's povCamTransform, whose X rotation
        /// Program prints as pitch, and CameraRecoil's rotation is printed as recoil.
        /// </summary>
        static GameObject buildPlayer()
        {
            GameObject p = new GameObject("Player") { layer = PLAYER };
            p.AddComponent<PhotonView>();
            p.AddComponent<Rigidbody>();
            p.AddComponent<LineRenderer>();
            p.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
            AudioSource sfx = p.AddComponent<AudioSource>();
            PlayerController controller = p.AddComponent<PlayerController>();
            Weapon weapon = p.AddComponent<Weapon>();

            GameObject cameras = child(p, "Cameras", new Vector3(0, 0.6f, 0));
            GameObject cameraRotation = child(cameras, "CameraRotation");
            GameObject pov = child(child(cameraRotation, "CameraRecoil"), "POVCamera");
            Camera cam = pov.AddComponent<Camera>();
            GameObject weaponHolder = child(p, "Weapon", new Vector3(0, 0.6f, 0));
            Transform weaponParent = child(weaponHolder, "WeaponParent", new Vector3(0.3f, -0.3f, 0.5f)).transform;

            controller.movementSpeed = 250f;
            controller.povCam = cam;
            controller.cameraParent = cameras;
            controller.povCamTransform = cameraRotation.transform;
            controller.ground = 1 << GROUND;
            // Placing it 0.95 below the centre puts the detector 0.05 above the bottom of the
            // 2-high collider.
            controller.groundDetector = child(p, "GroundDetector", new Vector3(0, -0.95f, 0)).transform;
            controller.player = p.transform;
            controller.Grappleable = 1 << GRAPPLEABLE;
            controller.releasePoint = child(p, "ReleasePoint", new Vector3(0.3f, 0.4f, 0.3f)).transform;
            controller.grappleCamera = pov.transform;
            controller.weapon = weaponHolder.transform;
            controller.weaponParent = weaponParent;

            weapon.loadout = guns;
            weapon.weaponParent = weaponParent;
            weapon.bulletHolePrefab = Engine.MakeAsset(new GameObject("BulletHole"));
            // << binds tighter than |, so the mask is 512 + 1024 + 4096 + 8192 = 13824: ground,
            // grapple wall, remote players and enemies, but not the PLAYER layer.
            weapon._shootableLayer = 1 << GROUND | 1 << GRAPPLEABLE | 1 << REMOTE_PLAYER | 1 << ENEMY;
            weapon._playerLayer = 1 << REMOTE_PLAYER;
            weapon.sfx = sfx;
            weapon._hitMarkerClip = new AudioClip { name = "HitMarker" };
            weapon._weaponData = guns[0];
            weapon.cam = cam;
            return p;
        }

        /// <summary>
        /// Each gun gets a model asset with an Anchor (Design and FirePoint/MuzzleFlash) and offset
        /// States children. The crit, recoil and other fixed values set here are the same for all
        /// guns, and only the arguments differ.
        /// </summary>
        static Gun gun(string name, float damage, float mediumRange, float longRange, float fireRate, string fireMode, int ammo, float reloadSpeed)
        {
            GameObject model = new GameObject(name);
            model.AddComponent<Sway>();
            GameObject anchor = child(model, "Anchor");
            child(anchor, "Design");
            child(child(anchor, "FirePoint", new Vector3(0, 0, 0.5f)), "MuzzleFlash").AddComponent<ParticleSystem>();
            GameObject states = child(model, "States");
            child(states, "ADS", new Vector3(-0.3f, 0.1f, 0));
            child(states, "Hip");
            child(states, "Sprinting", new Vector3(0.1f, -0.2f, -0.1f));
            child(states, "View", new Vector3(-0.2f, 0.1f, 0.2f));

            return new Gun
            {
                name = name, damage = damage, _mediumRangeDistance = mediumRange, _longRangeDistance = longRange,
                fireRate = fireRate, _critChance = 10f, _critMultiplier = 2f, _fireMode = fireMode, _adsFOVMultiplier = 0.7f,
                _gunshotAudio = new AudioClip { name = name + "Shot" }, _pitch = 1f,
                recoilX = -2f, recoilY = 1f, recoilZ = 0.5f, _snap = 6f, _returnSpeed = 2f,
                ammo = ammo, reloadSpeed = reloadSpeed,
                headShotMultiplier = 2f, bloom = 0.02f, kickUp = 5f, kickBack = 0.1f, adsSpeed = 8f,
                prefab = Engine.MakeAsset(model)
            };
        }

        static GameObject box(string name, Vector3 position, Vector3 size, int layer)
        {
            GameObject go = new GameObject(name) { layer = layer };
            go.transform.position = position;
            go.AddComponent<BoxCollider>().size = size;
            return go;
        }

        /// <summary>
        /// worldPositionStays false keeps localPosition relative to the parent, and the default
        /// value puts the child at the parent's origin.
        /// </summary>
        static GameObject child(GameObject parent, string name, Vector3 localPosition = default)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            return go;
        }
    }
}
