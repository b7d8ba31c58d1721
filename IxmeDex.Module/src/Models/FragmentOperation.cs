/*
 * Names the three fragment operations: delete, copy and cut.
 */
namespace IxmeDex.Models
{
    public enum FragmentOperation
    {
        Delete,
        Copy,
        Cut
    }
}
