// Stand-in for SharpDX.DirectInput: no DirectInput runtime exists here. The keyboard reports the
// keys held down in the window given to SetCooperativeLevel, as DirectInput key codes; the mouse
// reports no movement and no buttons; no joystick is attached.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SharpDX.DirectInput
{
    public enum Key
    {
        Escape = 1,
        Q = 16,
        Return = 28,
        A = 30,
        D = 32,
        Left = 203,
        Right = 205,
    }

    [Flags]
    public enum CooperativeLevel
    {
        Exclusive = 1,
        NonExclusive = 2,
        Foreground = 4,
        Background = 8,
    }

    public enum DeviceClass
    {
        All = 0,
        GameControl = 4,
    }

    public enum DeviceEnumerationFlags
    {
        AllDevices = 0,
        AttachedOnly = 1,
    }

    [Flags]
    public enum DeviceObjectTypeFlags
    {
        Axis = 3,
    }

    public static class ObjectGuid
    {
        public static readonly Guid XAxis = new Guid(1, 0, 0, new byte[8]);
        public static readonly Guid YAxis = new Guid(2, 0, 0, new byte[8]);
        public static readonly Guid ZAxis = new Guid(3, 0, 0, new byte[8]);
        public static readonly Guid RxAxis = new Guid(4, 0, 0, new byte[8]);
        public static readonly Guid RyAxis = new Guid(5, 0, 0, new byte[8]);
        public static readonly Guid RzAxis = new Guid(6, 0, 0, new byte[8]);
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; set; }
    }

    public class DeviceObjectInstance
    {
        public Guid ObjectType { get; set; }
        public int ObjectId { get; set; }
    }

    public class InputRange
    {
        public int Minimum { get; set; }
        public int Maximum { get; set; }
    }

    public class ObjectProperties
    {
        public InputRange Range { get; } = new InputRange();
    }

    public class Capabilities
    {
        public int ButtonCount { get; set; }
    }

    public class DirectInput
    {
        public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
        {
            return new List<DeviceInstance>();
        }
    }

    public abstract class Device
    {
        protected Control Window { get; private set; }

        public Capabilities Capabilities { get; } = new Capabilities();

        public virtual void SetCooperativeLevel(Control control, CooperativeLevel level)
        {
            Window = control;
        }

        public void Acquire()
        {
        }

        public void Unacquire()
        {
        }

        public IList<DeviceObjectInstance> GetObjects(DeviceObjectTypeFlags flags)
        {
            return new List<DeviceObjectInstance>();
        }

        public ObjectProperties GetObjectPropertiesById(int objectId)
        {
            return new ObjectProperties();
        }
    }

    public class KeyboardState
    {
        public List<Key> PressedKeys { get; } = new List<Key>();
    }

    public class Keyboard : Device
    {
        /// <summary>
        /// Only these seven keys are ever reported, where DirectInput's keyboard state covers every
        /// key.
        /// </summary>
        private static readonly Dictionary<Keys, Key> codes = new Dictionary<Keys, Key>
        {
            { Keys.Escape, Key.Escape }, { Keys.Q, Key.Q }, { Keys.Return, Key.Return },
            { Keys.A, Key.A }, { Keys.D, Key.D }, { Keys.Left, Key.Left }, { Keys.Right, Key.Right },
        };

        private readonly HashSet<Key> held = new HashSet<Key>();

        public Keyboard(DirectInput directInput)
        {
        }

        /// <summary>
        /// The level is ignored: keys are seen only through this control's KeyDown and KeyUp
        /// events, so neither exclusive nor background access is imitated.
        /// </summary>
        public override void SetCooperativeLevel(Control control, CooperativeLevel level)
        {
            if (Window != control)
            {
                control.KeyDown += (s, e) => { if (codes.TryGetValue(e.KeyCode, out var k)) lock (held) held.Add(k); };
                control.KeyUp += (s, e) => { if (codes.TryGetValue(e.KeyCode, out var k)) lock (held) held.Remove(k); };
            }
            base.SetCooperativeLevel(control, level);
        }

        /// <summary>
        /// Gives a state even if Acquire was never called, where DirectInput fails with a
        /// not-acquired error.
        /// </summary>
        public KeyboardState GetCurrentState()
        {
            var state = new KeyboardState();
            lock (held)
                state.PressedKeys.AddRange(held);
            return state;
        }
    }

    public class MouseState
    {
        public int X, Y, Z;
        public bool[] Buttons { get; } = new bool[8];
    }

    public class Mouse : Device
    {
        public Mouse(DirectInput directInput)
        {
        }

        public MouseState GetCurrentState()
        {
            return new MouseState();
        }
    }

    public class JoystickState
    {
        public int X, Y, Z, RotationX, RotationY, RotationZ;
        public bool[] Buttons { get; } = new bool[128];
    }

    public class Joystick : Device
    {
        public Joystick(DirectInput directInput, Guid instanceGuid)
        {
        }

        public JoystickState GetCurrentState()
        {
            return new JoystickState();
        }
    }
}
