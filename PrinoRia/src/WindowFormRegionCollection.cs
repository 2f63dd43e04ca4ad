/*
 * Read-only form region collection that the indexers return for a single Outlook window.
 */
namespace PrinoRia {
    using Microsoft.Office.Tools.Outlook;
    
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class WindowFormRegionCollection : FormRegionReadOnlyCollection {
    }
}
