/*
 * Named flip effects for drawing an image; None applies none.
 */
namespace GUIEngine
{
    public enum ImageEffect
    {
        None                = 0x00,
        FlipHorizontally    = 0x01,
        FlipVertically      = 0x100,
        FlipCenter          = 0x200
    }
}
