using SharpDX.DirectInput;
using System.Windows.Forms;
namespace Miko2.Win32Demo.Input {
  public class MouseDevice : InputDevice {
    private MouseDevice(Control parentWindow, DirectInput directInput)
      : base(parentWindow, directInput) {
      device = new Mouse(directInput);
      this.SetMode(true);
      // The three axes are X, Y and Z, and Z is the wheel.
      Initialize(3, 5);
    }

    public static MouseDevice GetDevice(Control parentWindow, DirectInput directInput) {
      return new MouseDevice(parentWindow, directInput);
    }

    public override void GetDeviceState() {
      var state = (device as Mouse).GetCurrentState();
      AxisState[0] = state.X;
      AxisState[1] = state.Y;
      AxisState[2] = state.Z;
      // Only the first ButtonCount buttons are copied.
      for (int i = 0; i < ButtonCount; i++) {
        ButtonState[i] = state.Buttons[i];
      }
    }
  }
}
