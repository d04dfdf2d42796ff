namespace Miko2.Win32Demo.Input
{
    using System.Collections.Generic;
    using SharpDX.DirectInput;

    /// <summary>
    /// Represents a joystick device.
    /// </summary>
    public class JoystickDevice : InputDevice
    {
        /// <summary>
        /// List of axes.
        /// </summary>
        protected List<JoystickDevice.AxisMapping> axisMapping;

        /// <summary>
        /// Initializes a new instance of the <see cref="JoystickDevice"/> class.
        /// </summary>
        /// <param name="parentWindow">The parent window to hook this device to.</param>
        /// <param name="directInput">The parent DirectInput instance.</param>
        /// <param name="deviceInstance">The current device instance.</param>
        private JoystickDevice(System.Windows.Forms.Control parentWindow, DirectInput directInput, DeviceInstance deviceInstance)
            : base(parentWindow, directInput)
        {
            this.axisMapping = new List<JoystickDevice.AxisMapping>();

            this.device = new Joystick(directInput, deviceInstance.InstanceGuid);
            // X, Y, Z, Rx, Ry and Rz map to slots 0 to 5. Any other axis object is left out.
            foreach (DeviceObjectInstance instance in this.device.GetObjects(DeviceObjectTypeFlags.Axis))
            {
                int axisID = 0;
                if (instance.ObjectType == ObjectGuid.XAxis)
                {
                    axisID = 0;
                }
                else if (instance.ObjectType == ObjectGuid.YAxis)
                {
                    axisID = 1;
                }
                else if (instance.ObjectType == ObjectGuid.ZAxis)
                {
                    axisID = 2;
                }
                else if (instance.ObjectType == ObjectGuid.RxAxis)
                {
                    axisID = 3;
                }
                else if (instance.ObjectType == ObjectGuid.RyAxis)
                {
                    axisID = 4;
                }
                else if (instance.ObjectType == ObjectGuid.RzAxis)
                {
                    axisID = 5;
                }
                else
                {
                    continue;
                }

                // The range is read once here and reused on every state read.
                ObjectProperties properties = this.device.GetObjectPropertiesById(instance.ObjectId);
                this.axisMapping.Add(new JoystickDevice.AxisMapping(axisID, properties.Range.Minimum, properties.Range.Maximum));
            }

            // Sorting by slot makes AxisState[0] the X axis whenever one exists, and
            // DirectInputProvider reads it as horizontal.
            this.axisMapping.Sort((AxisMapping x, AxisMapping y) => { return x.AxisID - y.AxisID; });

            // The axis count covers the mapped axes only, so it is at most six.
            this.Initialize(this.axisMapping.Count, this.device.Capabilities.ButtonCount);
            // Windowed mode: shared, foreground-only access.
            this.SetMode(true);
        }

        /// <summary>
        /// Gets a list of joystick devices.
        /// </summary>
        /// <param name="parentWindow">The parent window to hook this device to.</param>
        /// <param name="directInput">The parent DirectInput instance.</param>
        /// <returns>A list of joystick devices.</returns>
        public static List<JoystickDevice> GetDevices(System.Windows.Forms.Control parentWindow, DirectInput directInput)
        {
            List<JoystickDevice> deviceList = new List<JoystickDevice>();

            // Enumerated once; sticks attached later are not picked up.
            foreach (DeviceInstance instance in directInput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly))
            {
                deviceList.Add(new JoystickDevice(parentWindow, directInput, instance));
            }

            return deviceList;
        }

        /// <summary>
        /// Gets the device state and applies it.
        /// </summary>
        public override void GetDeviceState()
        {
            // A lost device throws SharpDXException here, which InputDevice.Update catches.
            JoystickState state = (this.device as Joystick).GetCurrentState();

            int axes = 0;
            foreach (AxisMapping mapping in this.axisMapping)
            {
                float axisValue = 0;
                switch (mapping.AxisID)
                {
                    case 0:
                        axisValue = state.X;
                        break;
                    case 1:
                        axisValue = state.Y;
                        break;
                    case 2:
                        axisValue = state.Z;
                        break;
                    case 3:
                        axisValue = state.RotationX;
                        break;
                    case 4:
                        axisValue = state.RotationY;
                        break;
                    case 5:
                        axisValue = state.RotationZ;
                        break;
                }

                // Scales the raw value with the range read at construction, targeting -1 to 1.
                // DirectInputProvider compares the result against ±0.35.
                this.AxisState[axes] = Util.UtilMath.Lerp(mapping.Minimum, mapping.Maximum, -1f, 1f, axisValue);
                axes++;
            }

            // Copies only as many buttons as the capabilities reported.
            for (int buttons = 0; buttons < this.ButtonCount; buttons++)
            {
                this.ButtonState[buttons] = state.Buttons[buttons];
            }
        }

        /// <summary>
        /// Stores information on a single axis.
        /// </summary>
        public class AxisMapping
        {
            /// <summary>
            /// ID of the axis.
            /// </summary>
            public int AxisID;

            /// <summary>
            /// Minimum value of the axis.
            /// </summary>
            public int Minimum;

            /// <summary>
            /// Maximum value of the axis.
            /// </summary>
            public int Maximum;

            /// <summary>
            /// Initializes a new instance of the <see cref="AxisMapping"/> class.
            /// </summary>
            /// <param name="axisID">Axis ID.</param>
            /// <param name="minimum">Axis minimum.</param>
            /// <param name="maximum">Axis maximum.</param>
            public AxisMapping(int axisID, int minimum, int maximum)
            {
                this.AxisID = axisID;
                this.Minimum = minimum;
                this.Maximum = maximum;
            }
        }
    }
}
