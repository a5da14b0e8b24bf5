/*
 * Static facade over UnityEngine.Input that names the game's inputs and maps each one to keyboard,
 * mouse or joystick keys. Cursor state comes from CursorSystem's static properties. Several
 * helpers switch keys on CursorByJoystick, so their answers depend on the mode CursorSystem.Update
 * last chose. A dictionary of named UniInputBinding entries adds remappable keys, which SetBinding
 * stores and IsBindingDown tests. Down and Up checks use Unity's per-frame key state and are true
 * only in the frame of the change.
 */
using System;
using System.Collections.Generic;
using Common.DI;
using UnityEngine;
using Object = UnityEngine.Object;
using Utils = Common.Ext.Utils;

namespace Common.Input
{
    using Input = UnityEngine.Input;

    public static class UniInput
    {
        private static Inject<CursorSystem> cursorSystem;

        /// <summary>
        /// Divisor for CursorWorldPositionWithCameraScale; ReloadDomain resets it to 1.
        /// </summary>
        public static float CameraScaleFactor = 1f;

        public static bool ActionPressed => CursorSystem.Pressed;
        public static Vector2 LastCursorPosition => CursorSystem.LastCursorPosition;
        public static Vector2 CursorPosition => CursorSystem.CursorPosition;

        public static bool CursorByJoystick => CursorSystem.JoystickActived;

        /// <summary>
        /// Reads Camera.main on each call and unprojects the cursor with screen z of 0.
        /// </summary>
        public static Vector2 CursorWorldPosition => Camera.main.ScreenToWorldPoint(CursorPosition);

        /// <summary>
        /// For example, a world position of (4, 2) with a factor of 2 gives (2, 1).
        /// </summary>
        public static Vector2 CursorWorldPositionWithCameraScale => CursorWorldPosition / CameraScaleFactor;

        public const KeyCode JOYSTICK_ACTION = KeyCode.JoystickButton0;
        public const KeyCode JOYSTICK_CANCEL = KeyCode.JoystickButton1;
        public const KeyCode JOYSTICK_MENU = KeyCode.JoystickButton7;
        public const KeyCode JOYSTICK_X = KeyCode.JoystickButton2;
        public const KeyCode JOYSTICK_Y = KeyCode.JoystickButton3;
        /// <summary>
        /// Keyed by UniInputBinding.Code, so a later SetBinding with the same code replaces the
        /// entry.
        /// </summary>
        private static IDictionary<string, UniInputBinding> Bindings = new Dictionary<string, UniInputBinding>();
        private static readonly KeyCode[] joystickKeyCodes = new KeyCode[]
        {
            KeyCode.JoystickButton0,
            KeyCode.JoystickButton1,
            KeyCode.JoystickButton2,
            KeyCode.JoystickButton3,
            KeyCode.JoystickButton4,
            KeyCode.JoystickButton5,
            KeyCode.JoystickButton6,
            KeyCode.JoystickButton7,
            KeyCode.JoystickButton8,
            KeyCode.JoystickButton9,
            KeyCode.JoystickButton10,
            KeyCode.JoystickButton11,
            KeyCode.JoystickButton12,
            KeyCode.JoystickButton13,
            KeyCode.JoystickButton14,
            KeyCode.JoystickButton15,
            KeyCode.JoystickButton16,
            KeyCode.JoystickButton17,
            KeyCode.JoystickButton18,
            KeyCode.JoystickButton19,
        };

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ReloadDomain()
        {
            Bindings.Clear();
            // The zoom binding steps the camera zoom with the keys IsZoomInDown reads.
            SetBinding(new UniInputBinding { Code = "zoom", KeyCode = KeyCode.RightControl, AltKeyCode = KeyCode.RightCommand });
            CameraScaleFactor = 1f;
        }

        /// <summary>
        /// An unknown code returns a binding with only Code set and every key None, and nothing is
        /// stored. UniInputBinding is a struct, so changes to the returned copy take effect only
        /// after SetBinding.
        /// </summary>
        public static UniInputBinding GetBinding(string code)
        {
            if (Bindings.TryGetValue(code, out var binding))
            {
                return binding;
            }

            return new UniInputBinding { Code = code };
        }

        public static void SetBinding(UniInputBinding binding)
        {
            Bindings[binding.Code] = binding;
        }

        /// <summary>
        /// In joystick mode this reads separate joystick axes; otherwise it equals
        /// GetPrimaryDirection.
        /// </summary>
        public static Vector2 GetSecondaryDirection()
        {
            if (CursorSystem.JoystickActived)
            {
                return new Vector2(Input.GetAxis("Joystick Horizontal"),Input.GetAxis("Joystick Vertical"));

            }
            return GetPrimaryDirection();
        }
        public static Vector2 GetPrimaryDirection()
        {
            return new Vector2(Input.GetAxis("Horizontal"),Input.GetAxis("Vertical"));
        }

        public static bool IsTabDown()
        {
            return Input.GetKeyDown(KeyCode.Tab);
        }

        /// <summary>
        /// Picks the key by cursor mode: JoystickButton5 in joystick mode, E otherwise.
        /// IsTriggerLeftDown mirrors it with JoystickButton4 and Q.
        /// </summary>
        public static bool IsTriggerRightDown()
        {
            if (CursorByJoystick)
            {
                return Input.GetKeyDown(KeyCode.JoystickButton5);
            }
            return Input.GetKeyDown(KeyCode.E);
        }

        public static bool IsTriggerLeftDown()
        {
            if (CursorByJoystick)
            {
                return Input.GetKeyDown(KeyCode.JoystickButton4);
            }
            return Input.GetKeyDown(KeyCode.Q);
        }
        /// <summary>
        /// In joystick mode, any raw trigger value past 0.01 of either sign counts. On keyboard,
        /// the Down arrow counts for as long as it is held.
        /// </summary>
        public static bool IsAnalogTriggerRightPress()
        {
            if (CursorByJoystick)
            {
                if (Math.Abs(Input.GetAxisRaw("Trigger Right")) > 0.01f)
                    return true;
            }
            else
            {
                return Input.GetKey(KeyCode.DownArrow);
            }
            return false;
        }

        public static bool IsAnalogTriggerLeftPress()
        {
            if (CursorByJoystick)
            {
                if (Math.Abs(Input.GetAxisRaw("Trigger Left")) > 0.01f)
                    return true;
            }
            else
            {
                return Input.GetKey(KeyCode.UpArrow);
            }
            return false;
        }

        public static bool IsPauseDown()
        {
            return Input.GetKeyDown(KeyCode.Alpha0) || Input.GetKeyDown(KeyCode.Keypad0) || Input.GetKeyDown(KeyCode.Space);
        }

        /// <summary>
        /// Unlike the fixed-speed checks, this one also answers to JoystickButton3.
        /// </summary>
        public static bool IsSpeedNextDown()
        {
            return Input.GetKeyDown(KeyCode.JoystickButton3) || Input.GetKeyDown(KeyCode.Alpha5) || Input.GetKeyDown(KeyCode.Keypad5);
        }

        public static bool IsSpeed1XDown()
        {
            return Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1);
        }

        public static bool IsSpeed2XDown()
        {
            return Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2);
        }

        public static bool IsSpeed3XDown()
        {
            return Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3);
        }

        /// <summary>
        /// Includes the left mouse button, which IsAcceptDown leaves out.
        /// </summary>
        public static bool IsActionDown()
        {
            return Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.JoystickButton0) || Input.GetKeyDown(KeyCode.Return);
        }

        public static bool IsAcceptDown()
        {
            return Input.GetKeyDown(KeyCode.JoystickButton0) || Input.GetKeyDown(KeyCode.Return);
        }

        public static bool IsActionUp()
        {
            return Input.GetMouseButtonUp(0) || Input.GetKeyUp(KeyCode.JoystickButton0) || Input.GetKeyUp(KeyCode.Return);
        }

        /// <summary>
        /// ActionPressed is true only while a joystick press is held in CursorSystem. With the
        /// mouse, this covers only the down and up frames.
        /// </summary>
        public static bool IsActionAny()
        {
            return ActionPressed || IsActionDown() || IsActionUp();
        }
        
       
        public static bool IsCancelDown()
        {
            return Input.GetKeyDown(KeyCode.JoystickButton1) || Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(1);
        }

        /// <summary>
        /// Escape satisfies both this and IsCancelDown in the same frame.
        /// </summary>
        public static bool IsMenuDown()
        {
            return Input.GetKeyDown(KeyCode.JoystickButton7) || Input.GetKeyDown(KeyCode.Escape);
        }

        /// <summary>
        /// Scans JoystickButton0 to JoystickButton19 and is true if any went down this frame;
        /// CursorSystem uses it to enter joystick mode.
        /// </summary>
        public static bool IsJoystickDown()
        {
            foreach (var kc in joystickKeyCodes)
            {
                if (Input.GetKeyDown(kc))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsMovingObjectDown()
        {
            return Input.GetKeyDown(KeyCode.M);
        }
        public static bool IsRemoveObjectDown()
        {
            return Input.GetKeyDown(KeyCode.Delete);
        }

        public static bool IsZoomInDown()
        {
            return Input.GetKeyDown(KeyCode.RightControl) || Input.GetKeyDown(KeyCode.RightCommand);
        }

        /// <summary>
        /// Logs each of those buttons that went down or up this frame.
        /// </summary>
        public static void DebugLogJoystick()
        {
            foreach (var kc in joystickKeyCodes)
            {
                if (Input.GetKeyDown(kc))
                {
                    UnityEngine.Debug.Log($"[Joystick] {kc} is down");
                }

                if (Input.GetKeyUp(kc))
                {
                    UnityEngine.Debug.Log($"[Joystick] {kc} is up");
                }
            }
        }

        /// <summary>
        /// Key and AltKeyCode fire on their down frame only when the modifier is None or held; the
        /// joystick key ignores the modifier. Unknown codes return false. For the zoom binding,
        /// pressing RightControl returns true because its modifier is None.
        /// </summary>
        public static bool IsBindingDown(string code)
        {
            if (Bindings.TryGetValue(code, out var binding))
            {
                var modifierCorrect = binding.ModifierKeyCode == KeyCode.None || Input.GetKey(binding.ModifierKeyCode);
                if (binding.KeyCode != KeyCode.None && modifierCorrect && Input.GetKeyDown(binding.KeyCode))
                {
                    return true;
                }
                if (binding.AltKeyCode != KeyCode.None && modifierCorrect && Input.GetKeyDown(binding.AltKeyCode))
                {
                    return true;
                }

                if (binding.JoystickKeyCode != KeyCode.None && IsJoystickDown() && Input.GetKeyDown(binding.JoystickKeyCode))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// A named key set looked up by Code. IsBindingDown skips any KeyCode left at None.
    /// </summary>
    public struct UniInputBinding
    {
        public string Code;
        public KeyCode ModifierKeyCode;
        public KeyCode KeyCode;
        public KeyCode AltKeyCode;
        public KeyCode JoystickKeyCode;
    }
}
