/*
 * Transform state: None (0, the default), Translate, Rotate, or Scale.
 */
namespace LayoutEditor
{
    public enum ObjectTransformState
    {
        None,
        Translate,
        Rotate,
        Scale
    }
}
