// Replacement for the game engine's input interface: the game hands its input in through it.
namespace com.talrerex.HurricaneXOL.Engine
{
    public enum GameKeys
    {
        Cancel,
        Option,
        Up,
        Down,
        Left,
        Right,
        Confirm,
        PageUp,
        PageDown,
        EnterButton,
        Enter,
        CancleButton,
        Back,
    }

    public enum InputKey
    {
        Left,
        Right,
        Fire2,
        Fire3,
        Start,
    }

    public interface IGameInput
    {
        bool GetKeyPressed(GameKeys key);
        bool GetKeyPressed(InputKey key);
        void Clear();
    }
}

namespace com.talrerex.HurricaneXOL.Extensions
{
    // the game engine's extension methods: imported by the GUI engine, none of them used
    internal static class Extensions
    {
    }
}
