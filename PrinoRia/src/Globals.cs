/*
 * Static holder for the add-in instance; the private constructor blocks instances.
 */
namespace PrinoRia
{
    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        internal static PrinoRiaAddIn PrinoRiaAddIn;
    }
}
