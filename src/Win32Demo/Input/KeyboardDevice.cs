namespace Miko2.Win32Demo.Input
{
    using SharpDX.DirectInput;

    /// <summary>
    /// Implements a keyboard device.
    /// </summary>
    public class KeyboardDevice : InputDevice
    {
        /// <summary>
        /// State of the device.
        /// </summary>
        private KeyboardState state;

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyboardDevice"/> class.
        /// </summary>
        /// <param name="parentWindow">The parent window to hook this device to.</param>
        /// <param name="directInput">The parent DirectInput instance.</param>
        private KeyboardDevice(System.Windows.Forms.Control parentWindow, DirectInput directInput)
            : base(parentWindow, directInput)
        {
            this.device = new Keyboard(directInput);
            // No axes and 256 buttons, indexed by Key value.
            this.Initialize(0, 256);

            // Fullscreen mode: exclusive, foreground-only access.
            this.SetMode(false);
            this.state = new KeyboardState();
        }

        /// <summary>
        /// Gets the keyboard device.
        /// </summary>
        /// <param name="parentWindow">The parent window to hook this device to.</param>
        /// <param name="directInput">The parent DirectInput instance.</param>
        /// <returns>The keyboard device instance.</returns>
        public static KeyboardDevice GetDevice(System.Windows.Forms.Control parentWindow, DirectInput directInput)
        {
            return new KeyboardDevice(parentWindow, directInput);
        }

        /// <summary>
        /// Gets the device state and applies it.
        /// </summary>
        public override void GetDeviceState()
        {
            Key[] pressedKeys;
            this.state.PressedKeys.Clear();

            // When unacquired, the read reports no keys pressed.
            pressedKeys = 
                this.acquired ? 
                (this.device as Keyboard).GetCurrentState().PressedKeys.ToArray() : 
                new Key[0];

            // A full reset on each read clears keys released since the last read.
            for (int x = 0; x < this.ButtonCount; x++)
            {
                this.ButtonState[x] = false;
            }

            foreach (Key key in pressedKeys)
            {
                // The Key value is the index and must stay below 256.
                this.ButtonState[(int)key] = true;
            }
        }
    }
}
