/*
 * Holds the add-in's form regions as a read-only list, and its two indexers take an Outlook
 * explorer or inspector window and ask the add-in for the form regions shown in that window.
 */
namespace PrinoRia {
    using Microsoft.Office.Interop.Outlook;
    using Microsoft.Office.Tools.Outlook;
    using System.Collections.Generic;
    using System.Diagnostics;
    
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class ThisFormRegionCollection : FormRegionReadOnlyCollection {
        
        /// <summary>
        /// The list passed in becomes the whole read-only contents; the constructor adds no other
        /// state.
        /// </summary>
        public ThisFormRegionCollection(IList<IFormRegion> list) : 
                base(list) {
        }
        
        internal WindowFormRegionCollection this[Explorer explorer] {
            get {
                return Globals.PrinoRiaAddIn.GetFormRegions<WindowFormRegionCollection>(explorer);
            }
        }
        
        internal WindowFormRegionCollection this[Inspector inspector] {
            get {
                return Globals.PrinoRiaAddIn.GetFormRegions<WindowFormRegionCollection>(inspector);
            }
        }
    }
}
