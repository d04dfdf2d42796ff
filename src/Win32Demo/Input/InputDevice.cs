namespace Miko2.Win32Demo.Input
{
    using SharpDX.DirectInput;

    /// <summary>
    /// Defines a single input device.
    /// </summary>
    public abstract class InputDevice
    {
        /// <summary>
        /// SharpDX device.
        /// </summary>
        protected Device device;

        /// <summary>
        /// Parent window control.
        /// </summary>
        protected System.Windows.Forms.Control parentWindow;

        /// <summary>
        /// State of the device.
        /// </summary>
        protected bool acquired;

        /// <summary>
        /// Gets the number of axes on the device.
        /// </summary>
        public int AxisCount { get; private set; }

        /// <summary>
        /// Gets the number of buttons on the device.
        /// </summary>
        public int ButtonCount { get; private set; }

        /// <summary>
        /// Gets the axis state of the device.
        /// </summary>
        public float[] AxisState
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the button state of the device.
        /// </summary>
        public bool[] ButtonState
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InputDevice"/> class.
        /// </summary>
        /// <param name="parentWindow">The parent window to hook this device to.</param>
        /// <param name="directInput">The parent DirectInput instance.</param>
        protected InputDevice(System.Windows.Forms.Control parentWindow, DirectInput directInput)
        {
            this.parentWindow = parentWindow;
            this.acquired = false;
        }

        /// <summary>
        /// Initializes common objects using implemented-determined sizes.
        /// </summary>
        /// <param name="axisCount">Number of axes.</param>
        /// <param name="buttonCount">Number of buttons.</param>
        protected void Initialize(int axisCount, int buttonCount)
        {
            // Subclasses must call this before Update, because the state arrays are sized only
            // here.
            this.AxisCount = axisCount;
            this.ButtonCount = buttonCount;
            this.AxisState = new float[axisCount];
            this.ButtonState = new bool[buttonCount];
        }

        /// <summary>
        /// Sets the mode of this device.
        /// </summary>
        /// <param name="windowed">A value indicating whether to run the device in windowed mode.</param>
        public void SetMode(bool windowed)
        {
            // The cooperative level is changed only while the device is unacquired.
            if (this.acquired)
            {
                this.device.Unacquire();
            }

            this.acquired = false;

            // Foreground means input arrives only while the window is active. Windowed mode shares
            // the device and fullscreen takes it exclusively.
            CooperativeLevel foreground = CooperativeLevel.Foreground;
            if (windowed)
            {
                this.device.SetCooperativeLevel(this.parentWindow, CooperativeLevel.NonExclusive | foreground);
            }
            else
            {
                this.device.SetCooperativeLevel(this.parentWindow, CooperativeLevel.Exclusive | foreground);
            }

            // Acquire fails, for example, when the window is not active. The device then stays
            // unacquired and Update retries each call.
            try
            {
                this.device.Acquire();
                this.acquired = true;
            }
            catch (SharpDX.SharpDXException)
            {
            }
        }

        /// <summary>
        /// Updates the device.
        /// </summary>
        public void Update()
        {
            try
            {
                if (!this.acquired)
                {
                    this.device.Acquire();
                }

                this.GetDeviceState();
                // Marked acquired only after a successful read.
                this.acquired = true;
            }
            catch (SharpDX.SharpDXException)
            {
                // On first loss the states are zeroed so held inputs do not stick. If it was
                // already unacquired, the arrays are left as they are.
                if (acquired)
                {
                    for (int x = 0; x < this.AxisCount; x++)
                    {
                        this.AxisState[x] = 0;
                    }

                    for (int x = 0; x < this.ButtonCount; x++)
                    {
                        this.ButtonState[x] = false;
                    }
                }
                this.acquired = false;
            }
        }

        /// <summary>
        /// Gets the device state and applies it.
        /// </summary>
        public abstract void GetDeviceState();
    }
}
