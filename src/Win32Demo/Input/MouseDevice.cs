namespace Miko2.Win32Demo.Input
{
    using System.Drawing;
    using System.Windows.Forms;
    using SharpDX.DirectInput;

    /// <summary>
    /// Implements a mouse device.
    /// </summary>
    public class MouseDevice : InputDevice
    {
        /// <summary>
        /// State of the device.
        /// </summary>
        private MouseState state;

        /// <summary>
        /// Initializes a new instance of the <see cref="MouseDevice"/> class.
        /// </summary>
        /// <param name="parentWindow">The parent window to hook this device to.</param>
        /// <param name="directInput">The parent DirectInput instance.</param>
        private MouseDevice(Control parentWindow, DirectInput directInput)
            : base(parentWindow, directInput)
        {
            this.device = new Mouse(directInput);
            // Two axes (cursor X and Y) and eight buttons.
            this.Initialize(2, 8);

            this.SetMode(false);
            this.state = new MouseState();
        }

        /// <summary>
        /// Gets the mouse device.
        /// </summary>
        /// <param name="parentWindow">The parent window to hook this device to.</param>
        /// <param name="directInput">The parent DirectInput instance.</param>
        /// <returns>The mouse device instance.</returns>
        public static MouseDevice GetDevice(Control parentWindow, DirectInput directInput)
        {
            return new MouseDevice(parentWindow, directInput);
        }

        /// <summary>
        /// Gets the device state and applies it.
        /// </summary>
        public override void GetDeviceState()
        {
            // When unacquired, the default state reports no buttons pressed.
            MouseState state = this.acquired ? (this.device as Mouse).GetCurrentState() : new MouseState();

            // The axes hold the cursor's screen position in pixels, not DirectInput movement
            // deltas or game units.
            Point point = Cursor.Position;

            this.AxisState[0] = point.X;
            this.AxisState[1] = point.Y;

            this.ButtonState[0] = state.Buttons[0];
            this.ButtonState[1] = state.Buttons[1];
            this.ButtonState[2] = state.Buttons[2];
            this.ButtonState[3] = state.Buttons[3];
            this.ButtonState[4] = state.Buttons[4];
            this.ButtonState[5] = state.Buttons[5];
            this.ButtonState[6] = state.Buttons[6];
            this.ButtonState[7] = state.Buttons[7];
        }
    }
}
