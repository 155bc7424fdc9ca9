// Replacement for the game engine's EngineX: the controller in use.
namespace Engine
{
    public static class EngineX
    {
        /// <summary>The name of the controller in use; none until the game sets it.</summary>
        public static string Controller { get; set; }

        /// <summary>Puts "_" and the controller's name before the last n characters of name.</summary>
        public static string GetControllerStr(string name, int n)
        {
            if (string.IsNullOrEmpty(Controller))
            {
                return name;
            }
            return name.Substring(0, name.Length - n) + "_" + Controller + name.Substring(name.Length - n);
        }
    }
}
