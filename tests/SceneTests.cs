/*
 * Drives the game's player, weapon, HUD, enemy and manager code through a scene that
 * SceneBuilder.Load builds afresh for each test, using only simulated keys, mouse movement and
 * engine frames. The constructor sets bloom and _critChance to zero on every gun, so tests raise
 * them only where they check them, and runs one frame before the test body starts. The press, hold
 * and look helpers set input, run a given number of frames and, for hold and look, undo the input
 * afterwards. The hits helper reads back the damage the game writes to the console. A remote
 * player is imitated by giving a view another OwnerActorNr or by adding TakeDamageRecorder to
 * catch its RPCs.
 */
using System;
using System.IO;
using System.Linq;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// the engine stand-in runs one scene per process
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Com.Norvotec.BioRunner
{
    // what the remote player's own client receives
    public class TakeDamageRecorder : MonoBehaviour
    {
        public int fromActor = -1;
        public bool critical;

        [PunRPC]
        void takeDamage(int player, float damage, bool critical)
        {
            fromActor = player;
            this.critical = critical;
        }
    }

    // the example's scene, driven by keys and mouse as the example drives it; one test a feature, then the rules
    public class SceneTests
    {
        /// <summary>
        /// Each getter calls through again on every read. The respawn test relies on this to reach
        /// the new player through me.
        /// </summary>
        static Gun rifle => SceneBuilder.guns[0];
        static PlayerController me => SceneBuilder.localPlayer();
        static Weapon weapon => me.GetComponent<Weapon>();
        static GameObject model => modelOf(weapon);
        static GameObject remoteModel => modelOf(SceneBuilder.remotePlayer.GetComponent<Weapon>());
        static Vector3 velocity => me.GetComponent<Rigidbody>().velocity;
        static Transform hud(string path) => GameObject.Find("HUD").transform.Find(path);
        static Transform recoilCamera => me.transform.Find("Cameras/CameraRotation/CameraRecoil");

        public SceneTests()
        {
            SceneBuilder.Load();
            foreach (Gun gun in SceneBuilder.guns)
            {
                gun.bloom = 0f;
                gun._critChance = 0f;
            }
            run(1);
        }

        static void run(int frames)
        {
            for (int i = 0; i < frames; i++) Engine.Frame();
        }

        static void press(KeyCode key, int frames)
        {
            Input.Press(key);
            run(frames);
        }

        /// <summary>
        /// Every key stays down for all the frames of the run and is released only after it, so
        /// several keys are held together.
        /// </summary>
        static void hold(int frames, params KeyCode[] keys)
        {
            foreach (KeyCode key in keys) Input.Hold(key);
            run(frames);
            foreach (KeyCode key in keys) Input.Release(key);
        }

        /// <summary>
        /// The mouse offset applies on each of the frames and is reset to zero afterwards, so the
        /// turn grows with the frame count.
        /// </summary>
        static void look(float x, float y, int frames)
        {
            Input.SetMouse(x, y);
            run(frames);
            Input.SetMouse(0, 0);
        }

        // the damage of each hit, as Debug.Log prints it
        static float[] hits(Action action)
        {
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            action();
            Console.SetOut(console);
            // Each line written to the console during the action is parsed as one float, so any
            // other console text there would make float.Parse throw. An action with no hits gives
            // an empty array.
            return log.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(float.Parse).ToArray();
        }

        static GameObject modelOf(Weapon w) => SceneBuilder.field<GameObject>(w, "currentWeapon");

        // presses jump: the change of vertical speed, above 0 when the body is thrown up afresh
        static float jump()
        {
            float before = velocity.y;
            press(KeyCode.Space, 2);
            return velocity.y - before;
        }

        /// <summary>
        /// An actor with no entry in Manager.playerStats counts as 0 for every stat.
        /// </summary>
        static int stat(int actor, StatTypes stat) =>
            GameObject.Find("Manager").GetComponent<Manager>().playerStats.TryGetValue(actor, out int[] stats) ? stats[(int)stat] : 0;

        static bool near(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 0.01f;

        [Fact]
        public void mouse_turns_the_player_pitches_the_camera_and_the_weapon_follows()
        {
            // 16 degrees of yaw from 10 frames at mouse x 1 means 1.6 degrees per unit per frame.
            // So y 0.5 gives 8 degrees of pitch, which the angles read back wrap to 360 − 8 = 352.
            // The weapon matches both angles, so it follows the camera's pitch as well as the
            // body's yaw.
            look(1f, 0.5f, 10);
            Assert.Equal(16f, me.transform.rotation.eulerAngles.y, 2);
            Assert.Equal(352f, me.povCamTransform.localEulerAngles.x, 2);
            Assert.Equal(352f, me.weapon.rotation.eulerAngles.x, 2);
            Assert.Equal(16f, me.weapon.rotation.eulerAngles.y, 2);
        }

        [Fact]
        public void pitch_stops_short_of_85_degrees_from_the_centre()
        {
            // At the 1.6 degrees per unit per frame seen above, 3 units for 60 frames would give
            // 288 degrees. Landing between 80 and 85 therefore shows the pitch is clamped.
            look(0f, 3f, 60);
            Assert.InRange(Quaternion.Angle(Quaternion.identity, me.povCamTransform.localRotation), 80f, 85f);
        }

        [Fact]
        public void walk_at_movement_speed_and_sprint_faster_with_a_wider_view_and_a_bobbing_weapon()
        {
            Vector3 weaponOrigin = me.weaponParent.localPosition;
            // After forty frames of W the speed is 5. Sprinting gives 7.5, 1.5 times the walk, and
            // widens the view to 72 degrees. Any shift of weaponParent of more than 0.001 from its
            // start counts as the bob.
            hold(40, KeyCode.W);
            Assert.Equal(5f, velocity.z, 1);
            Assert.True(Vector3.Distance(weaponOrigin, me.weaponParent.localPosition) > 0.001f);
            hold(40, KeyCode.W, KeyCode.LeftShift);
            Assert.Equal(7.5f, velocity.z, 1);
            Assert.Equal(72f, me.povCam.fieldOfView, 1);
        }

        [Fact]
        public void sprint_is_refused_while_aiming_or_firing()
        {
            // Aiming (Mouse1) or firing (Mouse0) held together with LeftShift leaves the speed at
            // the walking 5.
            hold(40, KeyCode.W, KeyCode.LeftShift, KeyCode.Mouse1);
            Assert.Equal(5f, velocity.z, 1);
            hold(40, KeyCode.W, KeyCode.LeftShift, KeyCode.Mouse0);
            Assert.Equal(5f, velocity.z, 1);
        }

        [Fact]
        public void jump_then_one_air_jump_then_nothing_until_grounded()
        {
            // Ten frames after a jump from the ground the body is above 2. The next press adds
            // upward speed (the air jump), and the one after only loses speed to gravity. After
            // 400 frames, back on the ground, a press raises vertical speed by more than 10.
            press(KeyCode.Space, 10);
            Assert.True(me.transform.position.y > 2f);
            Assert.True(jump() > 0f);
            Assert.True(jump() < 0f);
            run(400);
            float before = velocity.y;
            press(KeyCode.Space, 2);
            Assert.True(velocity.y > before + 10f);
        }

        [Fact]
        public void after_exactly_one_swing_one_more_air_jump()
        {
            // The ground jump and the air jump are spent first. E then starts and ends one swing,
            // which gives back a single air jump and no more.
            press(KeyCode.Space, 10);
            press(KeyCode.Space, 10);
            press(KeyCode.E, 2);
            press(KeyCode.E, 2);
            Assert.True(jump() > 0f);
            Assert.True(jump() < 0f);
        }

        [Fact]
        public void lunge_throws_the_body_along_the_camera_then_waits_out_its_cooldown()
        {
            // The 32-degree turn takes the camera off the z axis, so the dot product checks that
            // the lunge follows the camera. The second Q comes 60 frames after the first and is
            // refused. The third comes 138 frames after and lunges again, so the cooldown ends
            // between those counts.
            look(1f, 0f, 20);
            press(KeyCode.Q, 3);
            Assert.True(velocity.magnitude > 10f);
            Assert.True(Vector3.Dot(velocity.normalized, me.povCamTransform.forward) > 0.99f);
            run(57);
            press(KeyCode.Q, 3);
            Assert.True(velocity.magnitude < 1f);
            run(75);
            press(KeyCode.Q, 3);
            Assert.True(velocity.magnitude > 10f);
        }

        [Fact]
        public void swing_ties_a_spring_and_a_rope_to_the_wall_and_the_key_again_lets_go()
        {
            press(KeyCode.E, 2);
            SpringJoint joint = me.GetComponent<SpringJoint>();
            LineRenderer rope = me.GetComponent<LineRenderer>();
            // The anchor lies at z 14.5 on the wall the player faces. The rope runs from
            // releasePoint at index 0 to that anchor at index 1.
            Assert.Equal(14.5f, joint.connectedAnchor.z, 3);
            Assert.True(near(me.releasePoint.position, rope.GetPosition(0)) && near(joint.connectedAnchor, rope.GetPosition(1)));
            press(KeyCode.E, 2);
            Assert.Null(me.GetComponent<SpringJoint>());
            Assert.Equal(0, rope.positionCount);
        }

        [Fact]
        public void a_swing_needs_a_grappleable_surface_in_range_and_waits_a_second()
        {
            // At 1.6 degrees per unit per frame, 2.5 units for 45 frames is a 180-degree turn, so
            // the first E faces away from any grappleable surface in range. The second turn brings
            // the player back round. There E swings and E lets go. A third E within the wait is
            // refused, and one made 50 frames later is accepted.
            look(2.5f, 0f, 45);
            press(KeyCode.E, 2);
            Assert.Null(me.GetComponent<SpringJoint>());
            look(2.5f, 0f, 45);
            press(KeyCode.E, 2);
            press(KeyCode.E, 2);
            press(KeyCode.E, 2);
            Assert.Null(me.GetComponent<SpringJoint>());
            run(50);
            press(KeyCode.E, 2);
            Assert.NotNull(me.GetComponent<SpringJoint>());
        }

        [Fact]
        public void damage_lowers_the_health_bar_and_a_remote_kill_respawns_and_counts()
        {
            // Sixty frames after one U press, the bar shows 0.75 of full health. The 75 damage
            // from actor 2 then kills. The old player object compares equal to null and a new
            // local player exists. The manager counts a death for actor 1 and a kill for actor 2.
            press(KeyCode.U, 60);
            Assert.Equal(0.75f, hud("Health/HealthBar").localScale.x, 3);
            PlayerController dead = me;
            dead.photonView.RPC("takeDamage", RpcTarget.All, 2, 75f, false);
            run(1);
            Assert.True(dead == null);
            Assert.NotNull(me);
            Assert.Equal(1, stat(1, StatTypes.deaths));
            Assert.Equal(1, stat(2, StatTypes.kills));
        }

        [Fact]
        public void a_fall_or_own_damage_kills_with_no_kill_counted()
        {
            // Holding D for 180 frames walks the player off the floor, and the fall counts one
            // death. Four U presses then kill again. Neither death credits a kill to either actor.
            hold(180, KeyCode.D);
            Assert.Equal(1, stat(1, StatTypes.deaths));
            for (int i = 0; i < 4; i++) press(KeyCode.U, 1);
            Assert.Equal(2, stat(1, StatTypes.deaths));
            Assert.Equal(0, stat(1, StatTypes.kills) + stat(2, StatTypes.kills));
        }

        [Fact]
        public void a_shot_enemy_loses_health_and_is_destroyed_at_zero()
        {
            // P puts one enemy in the scene. Sixteen frames of fire leave it at 20 health, read
            // from the private field, and 5 more frames destroy it.
            press(KeyCode.P, 2);
            Enemy enemy = Object.FindObjectsOfType<Enemy>().Single();
            hold(16, KeyCode.Mouse0);
            Assert.Equal(20f, SceneBuilder.field<float>(enemy, "_currentHealth"));
            hold(5, KeyCode.Mouse0);
            Assert.Empty(Object.FindObjectsOfType<Enemy>());
        }

        [Fact]
        public void number_keys_equip_the_loadout_and_the_hud_shows_the_gun()
        {
            press(KeyCode.Alpha2, 2);
            Assert.Equal(1, weapon.currentIndex);
            Assert.Equal("Pistol(Clone)", model.name);
            Assert.Same(me.weaponParent, model.transform.parent);
            // Sway.isMine is true on the model of the local player's weapon and false on the
            // remote player's copy.
            Assert.True(model.GetComponent<Sway>().isMine);
            Assert.False(remoteModel.GetComponent<Sway>().isMine);
            // The HUD shows the pistol's ammo 12, magazine 12 and fire mode "Semi".
            Assert.Equal(new[] { "12", "12", "Semi" }, new[] { "AmmoCount", "MagSize", "FireMode" }.Select(n => hud("Ammo/" + n).GetComponent<TextMeshProUGUI>().text));

            // a late joiner's copy of a player whose equip it never received: no weapon until the next one
            GameObject late = PhotonNetwork.Instantiate("Player", new Vector3(0, 1, -5), Quaternion.identity);
            // Actor 3 is neither the local player nor the scene's remote one. The fire RPC sent
            // before any equip must not fail, and the equip RPC then gives that copy the pistol.
            late.GetPhotonView().OwnerActorNr = 3;
            run(2);
            late.GetPhotonView().RPC("fire", RpcTarget.All);
            late.GetPhotonView().RPC("equip", RpcTarget.All, 1);
            Assert.Equal("Pistol(Clone)", modelOf(late.GetComponent<Weapon>()).name);
        }

        [Fact]
        public void an_equip_outside_the_loadout_changes_nothing()
        {
            // With the loadout cut to two guns, Alpha3 asks for index 2, which lies outside it.
            // The index stays 0 and the same model object remains.
            weapon.loadout = weapon.loadout.Take(2).ToArray();
            GameObject before = model;
            press(KeyCode.Alpha3, 2);
            Assert.Equal(0, weapon.currentIndex);
            Assert.Same(before, model);
        }

        [Fact]
        public void held_fire_hits_the_remote_player_at_the_fire_rate_and_shows_the_hit()
        {
            TakeDamageRecorder remote = SceneBuilder.remotePlayer.AddComponent<TakeDamageRecorder>();
            // Eleven held frames fire three shots of 20 into the remote player, leaving 27 of 30.
            // The recorder sees actor 1, the local player's number, as the shooter. The hit marker
            // is fully opaque right after and under half alpha 30 frames later. A hit on a player
            // leaves no bullet hole.
            Assert.Equal(new[] { 20f, 20f, 20f }, hits(() => hold(11, KeyCode.Mouse0)));
            Assert.Equal(27, rifle.getAmmoCount());
            Assert.Equal(1, remote.fromActor);
            Assert.Equal(1f, hud("HitMarker/hmImage").GetComponent<Image>().color.a);
            Assert.Same(rifle._gunshotAudio, weapon.sfx.clip);
            Assert.Equal(0, SceneBuilder.bulletHoles());
            run(30);
            Assert.True(hud("HitMarker/hmImage").GetComponent<Image>().color.a < 0.5f);
        }

        [Fact]
        public void a_shot_at_the_floor_leaves_a_bullet_hole_for_five_seconds()
        {
            // Looking 32 degrees down puts the shot into the floor. The hole is still there 241
            // frames after the shot and gone 261 frames after, so its lifetime ends between them.
            look(0f, -2f, 10);
            hold(1, KeyCode.Mouse0);
            Assert.Equal(1, SceneBuilder.bulletHoles());
            run(240);
            Assert.Equal(1, SceneBuilder.bulletHoles());
            run(20);
            Assert.Equal(0, SceneBuilder.bulletHoles());
        }

        [Fact]
        public void damage_falls_off_past_medium_and_long_range_and_a_crit_multiplies_it()
        {
            float shot()
            {
                // Each shot is one held frame of fire followed by five idle frames.
                float damage = hits(() => hold(1, KeyCode.Mouse0)).Single();
                run(5);
                return damage;
            }
            // Past a medium range of 3 the damage drops to 16, 0.8 of 20. Past a long range of 4
            // it drops to 12, 0.6 of 20. A crit chance of 100 then doubles the 12 to 24.
            Assert.Equal(20f, shot(), 3);
            rifle._mediumRangeDistance = 3f;
            Assert.Equal(16f, shot(), 3);
            rifle._longRangeDistance = 4f;
            Assert.Equal(12f, shot(), 3);
            rifle._critChance = 100f;
            Assert.Equal(24f, shot(), 3);

            // a crit on a shot that hits nothing is not carried to the next shot
            TakeDamageRecorder remote = SceneBuilder.remotePlayer.AddComponent<TakeDamageRecorder>();
            // A 48-degree upward look sends a crit shot into empty air, and the opposite look
            // levels the camera again. With the crit chance back at 0, the next hit does 12 and
            // arrives with critical false.
            look(0f, 3f, 10);
            hold(1, KeyCode.Mouse0);
            look(0f, -3f, 10);
            rifle._critChance = 0f;
            Assert.Equal(12f, shot(), 3);
            Assert.False(remote.critical);
        }

        [Fact]
        public void the_last_third_sounds_lower_and_an_empty_magazine_fires_nothing()
        {
            // After 96 held frames the shot sound keeps pitch 1. Five more frames reach the last
            // third of the magazine and drop the pitch to 0.9. Fifty more empty the magazine, and
            // 20 further held frames log no hit.
            hold(96, KeyCode.Mouse0);
            Assert.Equal(1f, weapon.sfx.pitch);
            hold(5, KeyCode.Mouse0);
            Assert.Equal(0.9f, weapon.sfx.pitch);
            hold(50, KeyCode.Mouse0);
            Assert.Equal(0, rifle.getAmmoCount());
            Assert.Empty(hits(() => hold(20, KeyCode.Mouse0)));
        }

        [Fact]
        public void reload_hides_the_model_and_fills_the_magazine_after_reload_speed()
        {
            // One shot leaves 29, and R hides the model. Held fire during the reload spends
            // nothing. Seventy-one frames after R the magazine is still 29 and the model hidden;
            // 81 frames after, it is full and shown. So the reload speed ends between those
            // counts.
            hold(1, KeyCode.Mouse0);
            press(KeyCode.R, 1);
            Assert.False(model.activeSelf);
            hold(70, KeyCode.Mouse0);
            Assert.Equal(29, rifle.getAmmoCount());
            Assert.False(model.activeSelf);
            run(10);
            Assert.Equal(30, rifle.getAmmoCount());
            Assert.True(model.activeSelf);

            // a switch cancels the reload, and the next one works
            hold(1, KeyCode.Mouse0);
            press(KeyCode.R, 1);
            press(KeyCode.Alpha2, 1);
            press(KeyCode.Alpha1, 1);
            run(80);
            Assert.Equal(29, rifle.getAmmoCount());
            press(KeyCode.R, 80);
            Assert.Equal(30, rifle.getAmmoCount());
        }

        [Fact]
        public void aim_sprint_and_inspect_move_the_weapon_anchor_and_inspecting_blocks_fire()
        {
            // A state counts as reached when the model's Anchor sits within 0.01 of that state's
            // marker under States.
            bool at(string state) => near(model.transform.Find("States/" + state).localPosition, model.transform.Find("Anchor").localPosition);
            // Aiming moves the anchor to ADS, narrows the view to 42 degrees and hides the
            // crosshair. LeftShift alone then reaches Sprinting. F with fire held reaches View and
            // spends no round.
            hold(60, KeyCode.Mouse1);
            Assert.True(at("ADS"));
            Assert.Equal(42f, me.povCam.fieldOfView, 1);
            Assert.False(hud("Crosshair").gameObject.activeSelf);
            hold(60, KeyCode.LeftShift);
            Assert.True(at("Sprinting"));
            hold(60, KeyCode.F, KeyCode.Mouse0);
            Assert.True(at("View"));
            Assert.Equal(30, rifle.getAmmoCount());
        }

        [Fact]
        public void a_shot_kicks_the_model_up_and_back_and_turns_the_recoil_camera_which_returns()
        {
            // One shot pushes the model back by about 0.1 and sets its local x angle to 354–357, 3
            // to 6 degrees in negative x. Twenty frames later the recoil camera is under a degree
            // off in the same direction. After 300 more it is back within 1 degree of identity.
            // Mouse1 then stays held to the end, and aiming roughly halves the kick back, to
            // 0.045–0.05.
            hold(1, KeyCode.Mouse0);
            Assert.InRange(model.transform.localPosition.z, -0.1f, -0.09f);
            Assert.InRange(model.transform.localEulerAngles.x, 354f, 357f);
            run(20);
            Assert.InRange(recoilCamera.localEulerAngles.x, 359f, 359.9f);
            run(300);
            Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, recoilCamera.localRotation), 1);
            Input.Hold(KeyCode.Mouse1);
            run(60);
            hold(1, KeyCode.Mouse0);
            Assert.InRange(model.transform.localPosition.z, -0.05f, -0.045f);
        }

        [Fact]
        public void sway_turns_the_owners_model_against_the_mouse_and_less_when_aiming()
        {
            // The mouse stays at x 1 for all 40 frames. The owner's model ends at 357, 3 degrees
            // against the turn, while the remote copy stays at 0. Holding aim brings it to 359.4,
            // a swing of 0.6 degrees, a fifth as much.
            Input.SetMouse(1f, 0f);
            run(40);
            Assert.Equal(357f, model.transform.localEulerAngles.y, 1);
            Assert.Equal(0f, remoteModel.transform.localEulerAngles.y);
            Input.Hold(KeyCode.Mouse1);
            run(40);
            Assert.Equal(359.4f, model.transform.localEulerAngles.y, 1);
        }
    }
}
