/*
 * Holds the key bindings as static fields, read without an instance. Mouse buttons are keys too
 * (fireKey is Mouse0, aimDownSightKey is Mouse1), and the example's hold, release and press
 * commands take these same KeyCode names.
 */
using UnityEngine;

namespace Com.Norvotec.BioRunner
{
    public class Controls
    {
        public static Controls Instance = new Controls();

        #region key bindings
        public static KeyCode aimDownSightKey = KeyCode.Mouse1;
        public static KeyCode fireKey = KeyCode.Mouse0;
        public static KeyCode jumpKey = KeyCode.Space;
        public static KeyCode sprintKey = KeyCode.LeftShift;
        public static KeyCode lungeKey = KeyCode.Q;
        public static KeyCode swingKey = KeyCode.E;
        public static KeyCode reloadKey = KeyCode.R;
        public static KeyCode equipWeapon1 = KeyCode.Alpha1;
        public static KeyCode equipWeapon2 = KeyCode.Alpha2;
        public static KeyCode equipWeapon3 = KeyCode.Alpha3;
        public static KeyCode spectateWeapon = KeyCode.F;
        #endregion
    }
}
