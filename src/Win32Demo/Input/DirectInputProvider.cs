namespace Miko2.Win32Demo.Input
{
    using System.Collections.Generic;
    using Miko2.Interfaces;
    using Miko2.Win32Demo.Game;
    using SharpDX.DirectInput;

    /// <summary>
    /// Handles input using DirectInput.
    /// </summary>
    public class DirectInputProvider : IInputProvider
    {
        /// <summary>
        /// DirectInput instance.
        /// </summary>
        private DirectInput directInput;

        /// <summary>
        /// Keyboard device.
        /// </summary>
        private KeyboardDevice keyboardDevice;

        /// <summary>
        /// Mouse device.
        /// </summary>
        private MouseDevice mouseDevice;

        /// <summary>
        /// List of joystick devices.
        /// </summary>
        private List<JoystickDevice> joystickDevices;

        /// <summary>
        /// Gets a value indicating whether the left input has been pressed.
        /// </summary>
        public bool Left { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the right input has been pressed.
        /// </summary>
        public bool Right { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the OK input has been pressed.
        /// </summary>
        public bool OK { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the cancel input has been pressed.
        /// </summary>
        public bool Cancel { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the cheat input has been pressed.
        /// </summary>
        public bool Cheat { get; private set; }

        /// <summary>
        /// Gets or sets the parent window.
        /// </summary>
        private System.Windows.Forms.Control ParentWindow
        {
            get;
            set;
        }

        /// <summary>
        /// Previous state of the left input.
        /// </summary>
        private bool previousLeft;

        /// <summary>
        /// Previous state of the right input.
        /// </summary>
        private bool previousRight;

        /// <summary>
        /// Previous state of the OK input.
        /// </summary>
        private bool previousOK;

        /// <summary>
        /// Previous state of the cancel input.
        /// </summary>
        private bool previousCancel;

        /// <summary>
        /// Previous state of the cheat input.
        /// </summary>
        private bool previousCheat;

        /// <summary>
        /// Current state of the left input.
        /// </summary>
        private bool currentLeft;

        /// <summary>
        /// Current state of the right input.
        /// </summary>
        private bool currentRight;

        /// <summary>
        /// Current state of the OK input.
        /// </summary>
        private bool currentOK;

        /// <summary>
        /// Current state of the cancel input.
        /// </summary>
        private bool currentCancel;

        /// <summary>
        /// Current state of the cheat input.
        /// </summary>
        private bool currentCheat;

        /// <summary>
        /// Width of the configured game device.
        /// </summary>
        private float gameWidth;

        /// <summary>
        /// Height of the configured game device.
        /// </summary>
        private float gameHeight;

        /// <summary>
        /// Virtual width.
        /// </summary>
        private float virtualWidth;

        /// <summary>
        /// Virtual height.
        /// </summary>
        private float virtualHeight;

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectInputProvider"/> class.
        /// </summary>
        /// <param name="settings">The game settings.</param>
        public DirectInputProvider(Settings settings)
        {
            // The virtual height is fixed at 720 and the width follows the aspect. For example, a
            // 1280x1024 device gives 720 / 1024 * 1280 = 900.
            this.gameWidth = settings.DeviceWidth;
            this.gameHeight = settings.DeviceHeight;

            this.virtualHeight = 720;
            this.virtualWidth = (this.virtualHeight / this.gameHeight) * this.gameWidth;
        }

        /// <summary>
        /// Initializes the device provider.
        /// </summary>
        /// <param name="parentWindow">The parent window to attach to.</param>
        public void Initialize(System.Windows.Forms.Control parentWindow)
        {
            this.ParentWindow = parentWindow;
            // Device lists are fixed from here on. Keyboard and mouse open exclusive, joysticks
            // shared.
            this.directInput = new DirectInput();

            this.keyboardDevice = KeyboardDevice.GetDevice(parentWindow, this.directInput);
            this.mouseDevice = MouseDevice.GetDevice(parentWindow, this.directInput);
            this.joystickDevices = JoystickDevice.GetDevices(parentWindow, this.directInput);

            this.Left = false;
            this.Right = false;
            this.OK = false;
            this.Cancel = false;

            this.previousLeft = false;
            this.previousRight = false;
            this.previousOK = false;
            this.previousCancel = false;
            this.previousCheat = false;

            this.currentLeft = false;
            this.currentRight = false;
            this.currentOK = false;
            this.currentCancel = false;
            this.currentCheat = false;
        }

        /// <summary>
        /// Updates the input provider.
        /// </summary>
        public void Update()
        {
            // Previous values are saved before the current ones are cleared and rebuilt from every
            // device. Input held on any device counts once.
            this.previousLeft = this.currentLeft;
            this.previousRight = this.currentRight;
            this.previousOK = this.currentOK;
            this.previousCancel = this.currentCancel;
            this.previousCheat = this.currentCheat;

            this.currentLeft = false;
            this.currentRight = false;
            this.currentOK = false;
            this.currentCancel = false;
            this.currentCheat = false;

            this.keyboardDevice.Update();
            // Indices are DirectInput Key values, which KeyboardDevice uses as ButtonState
            // indices.
            if (this.keyboardDevice.ButtonState[(int)Key.A] || this.keyboardDevice.ButtonState[(int)Key.Left])
            {
                this.currentLeft = true;
            }

            if (this.keyboardDevice.ButtonState[(int)Key.D] || this.keyboardDevice.ButtonState[(int)Key.Right])
            {
                this.currentRight = true;
            }

            if (this.keyboardDevice.ButtonState[(int)Key.Return])
            {
                this.currentOK = true;
            }

            if (this.keyboardDevice.ButtonState[(int)Key.Escape])
            {
                this.currentCancel = true;
            }

            if (this.keyboardDevice.ButtonState[(int)Key.Q])
            {
                this.currentCheat = true;
            }

            // The mouse is polled, but none of its state feeds a command.
            this.mouseDevice.Update();

            foreach (JoystickDevice stick in this.joystickDevices)
            {
                stick.Update();
                // Dead zone ±0.35 on axis 0. Each stick is assumed to have at least one axis and
                // two buttons.
                if (stick.AxisState[0] < -0.35f)
                {
                    this.currentLeft = true;
                }

                if (stick.AxisState[0] > 0.35f)
                {
                    this.currentRight = true;
                }

                if (stick.ButtonState[0])
                {
                    this.currentOK = true;
                }

                if (stick.ButtonState[1])
                {
                    this.currentCancel = true;
                }

                // Buttons beyond 1 are checked against the array length, so pads with fewer
                // buttons still work.
                if (stick.ButtonState.Length > 2 && stick.ButtonState[2])
                {
                    this.currentOK = true;
                }

                if (stick.ButtonState.Length > 3 && stick.ButtonState[3])
                {
                    this.currentCancel = true;
                }

                if (stick.ButtonState.Length > 4 && stick.ButtonState[4])
                {
                    this.currentLeft = true;
                }

                if (stick.ButtonState.Length > 5 && stick.ButtonState[5])
                {
                    this.currentRight = true;
                }

                if (stick.ButtonState.Length > 6 && stick.ButtonState[6])
                {
                    this.currentOK = true;
                }

                if (stick.ButtonState.Length > 7 && stick.ButtonState[7])
                {
                    this.currentCancel = true;
                }
            }

            // True only on the update where an input goes from released to held. Holding for 10
            // updates gives one press on the first.
            this.Left = this.currentLeft & !this.previousLeft;
            this.Right = this.currentRight & !this.previousRight;
            this.OK = this.currentOK & !this.previousOK;
            this.Cancel = this.currentCancel & !this.previousCancel;
            this.Cheat = this.currentCheat & !this.previousCheat;
        }
    }
}
