/*
 * Holds the password entered in the new-password dialog for the caller to read.
 */
namespace IxmeDex.MacroTemplate
{
    public class MacroTypePasswordViewModel : ViewModel
    {
        public string Password { get; set; }

        public MacroTypePasswordViewModel() { }
    }
}
