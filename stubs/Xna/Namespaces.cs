// Stand-in for XNA 3.1, which draws nothing: the namespaces the GUI engine imports and uses nothing from.
namespace Microsoft.Xna.Framework.Audio
{
    internal class Namespace
    {
    }
}

namespace Microsoft.Xna.Framework.Input
{
    internal class Namespace
    {
    }
}

namespace Microsoft.Xna.Framework.Media
{
    internal class Namespace
    {
    }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    internal class Namespace
    {
    }
}
