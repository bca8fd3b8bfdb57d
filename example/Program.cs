/*
 * Drives the game scene from commands read on standard input. Main builds the scene once with
 * SceneBuilder.Load, and run then parses each line. The hold, release, press and mouse commands
 * only set the input state that later frames read. The hit command sends a takeDamage RPC to the
 * local player. The frames command advances the engine and then prints a snapshot of the player,
 * camera, HUD, weapon, stats, enemies and bullet holes. A malformed line prints an error and
 * changes nothing.
 */
using System;
using System.Globalization;
using System.Linq;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Com.Norvotec.BioRunner
{
    // reads commands from standard input, one a line:
    //   hold KEY | release KEY | press KEY | mouse X Y | frames N | hit ACTOR DAMAGE
    public static class Program
    {
        public static void Main()
        {
            // The invariant culture makes printed vectors and numbers use a dot as the decimal
            // separator on any machine locale.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            SceneBuilder.Load();
            string line;
            // ReadLine gives null at end of input, which ends the program.
            while ((line = Console.ReadLine()) != null)
            {
                run(line);
            }
        }

        static void run(string line)
        {
            // RemoveEmptyEntries tolerates repeated spaces, and a blank line yields no words and
            // is ignored.
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            switch (w[0])
            {
                // The when-clauses check the word count and parse the arguments, and any failure
                // falls to default: "hold W" holds W, but "hold W now" prints the error.
                case "hold" when w.Length == 2 && key(w[1], out KeyCode k):
                    Input.Hold(k);
                    break;
                case "release" when w.Length == 2 && key(w[1], out KeyCode k):
                    Input.Release(k);
                    break;
                case "press" when w.Length == 2 && key(w[1], out KeyCode k):
                    Input.Press(k);
                    break;
                case "mouse" when w.Length == 3 && number(w[1], out float x) && number(w[2], out float y):
                    Input.SetMouse(x, y);
                    break;
                // "frames 0" runs no frame but still prints the state, and a negative count is
                // rejected.
                case "frames" when w.Length == 2 && int.TryParse(w[1], out int n) && n >= 0:
                    for (int i = 0; i < n; i++) Engine.Frame();
                    print();
                    break;
                case "hit" when w.Length == 3 && int.TryParse(w[1], out int actor) && number(w[2], out float damage):
                    SceneBuilder.localPlayer().photonView.RPC("takeDamage", RpcTarget.All, actor, damage, false);
                    break;
                default:
                    Console.WriteLine("error: cannot read: " + line);
                    break;
            }
        }

        /// <summary>
        /// Enum.TryParse maps numeric text such as "7" to a KeyCode by value, so the name must
        /// start with a letter; matching is case-sensitive.
        /// </summary>
        static bool key(string name, out KeyCode key) => Enum.TryParse(name, out key) && char.IsLetter(name[0]);

        static bool number(string text, out float value) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        // engine angles run 0..360; printed from -180 to 180
        static float signed(float angle) => angle > 180f ? angle - 360f : angle;

        static string angles(Quaternion q) => $"({signed(q.eulerAngles.x):F1}, {signed(q.eulerAngles.y):F1}, {signed(q.eulerAngles.z):F1})";

        static void print()
        {
            PlayerController p = SceneBuilder.localPlayer();
            Weapon weapon = p.GetComponent<Weapon>();
            LineRenderer rope = p.GetComponent<LineRenderer>();
            GameObject model = SceneBuilder.field<GameObject>(weapon, "currentWeapon");
            Transform hud = GameObject.Find("HUD").transform;
            string text(string name) => hud.Find("Ammo/" + name).GetComponent<TextMeshProUGUI>().text;

            // Pitch is the negated signed X rotation of povCamTransform, so a local X of 350
            // prints as pitch 10.0; subtracting from 0f instead of negating keeps a zero from
            // printing as -0.0. The rope shows only when the LineRenderer has exactly two points.
            Console.WriteLine($"player   pos {p.transform.position} vel {p.GetComponent<Rigidbody>().velocity} " +
                $"yaw {signed(p.transform.rotation.eulerAngles.y):F1} pitch {0f - signed(p.povCamTransform.localEulerAngles.x) + 0f:F1} " +
                $"grounded {SceneBuilder.field<bool>(p, "isGrounded")} swinging {SceneBuilder.field<bool>(p, "isSwinging")} " +
                "rope " + (rope.positionCount == 2 ? $"{rope.GetPosition(0)} -> {rope.GetPosition(1)}" : "none"));
            Console.WriteLine($"camera   fov {p.povCam.fieldOfView:F1} recoil {angles(p.transform.Find("Cameras/CameraRotation/CameraRecoil").localRotation)}");
            Console.WriteLine($"hud      health {hud.Find("Health/HealthBar").localScale.x:F3} ammo {text("AmmoCount")}/{text("MagSize")} {text("FireMode")} " +
                $"crosshair {hud.Find("Crosshair").gameObject.activeSelf} hitmarker {hud.Find("HitMarker/hmImage").GetComponent<Image>().color.a:F2}");
            // model is tested with the engine object's bool conversion, so a missing or destroyed
            // model prints "none".
            Console.WriteLine($"weapon   {weapon.currentIndex} holder {angles(p.weapon.rotation)} " + (model ? $"{model.name} shown {model.activeSelf} anchor {model.transform.Find("Anchor").localPosition} " +
                $"model {model.transform.localPosition} {angles(model.transform.localRotation)}" : "none") + $" sound pitch {weapon.sfx.pitch:F1}");
            Manager manager = GameObject.Find("Manager").GetComponent<Manager>();
            // Entries are sorted by actor number so the order is the same on every run, and each
            // array is indexed by StatTypes.
            Console.WriteLine("stats    " + string.Join(", ", manager.playerStats.OrderBy(s => s.Key)
                .Select(s => $"actor {s.Key}: {s.Value[(int)StatTypes.kills]} kills {s.Value[(int)StatTypes.deaths]} deaths")));
            Console.WriteLine("enemies  " + string.Join(", ", Object.FindObjectsOfType<Enemy>()
                .Select(e => $"{e.transform.position} health {SceneBuilder.field<float>(e, "_currentHealth"):F1}")));
            Console.WriteLine($"holes    {SceneBuilder.bulletHoles()}");
        }
    }
}
