/*
 * Read-only on/off input flags: Left, Right, OK, Cancel and Cheat.
 */
namespace Miko2.Interfaces
{
    public interface IInputProvider
    {
        bool Left { get; }

        bool Right { get; }

        bool OK { get; }

        bool Cancel { get; }

        bool Cheat { get; }
    }
}
