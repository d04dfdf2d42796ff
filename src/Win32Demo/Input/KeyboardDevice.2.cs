using SharpDX.DirectInput;
using System.Windows.Forms;

namespace Miko2.Win32Demo.Input {
  public class KeyboardDevice : InputDevice {
    /// <summary>
    /// Private, so devices are only made through GetDevice.
    /// </summary>
    private KeyboardDevice(Control parentWindow, DirectInput directInput) : base(parentWindow, directInput) {
      device = new Keyboard(directInput);
      this.SetMode(true);
      Initialize(0, 0x100);
    }
    public static KeyboardDevice GetDevice(Control parentWindow, DirectInput directInput) {
      return new KeyboardDevice(parentWindow, directInput);
    }
    /// <summary>
    /// Every entry is cleared first so released keys read false. Then each pressed key sets the
    /// entry at its Key value.
    /// </summary>
    public override void GetDeviceState() {
      var state = (device as Keyboard).GetCurrentState();
      for (int i = 0; i < 0xff; i++) {
        ButtonState[i] = false;
      }
      foreach (Key key in state.PressedKeys) {
        ButtonState[((int)key)] = true;
      }
    }
  }
}
