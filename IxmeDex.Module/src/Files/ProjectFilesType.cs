/*
 * Lists the recognized project file kinds, with Unknown as the default zero value.
 */
namespace IxmeDex.Files
{
    public enum ProjectFilesType
    {
        Unknown,
        IxmeDex,
        IxmeDexBak,
        MACRO_FILE
    }
}
