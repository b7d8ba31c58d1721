/*
 * Declares an abstract base holding a page and shape, with three empty subclasses.
 */
namespace Drawio
{
    public abstract class Animator
    {
        public Page Owner;
        public Shape Target;
    }

    public class TextAnimator : Animator
    {
    }

    public class FillAnimator : Animator
    {
    }

    public class CompositeAnimator : Animator
    {
    }

}
