/*
 * Gives Office ribbon XML with no controls, only an onLoad callback. When the ribbon loads,
 * Ribbon_Load stores the IRibbonUI in PrinoRiaAddIn.m_Ribbon. ComVisible lets Office call the
 * class through COM.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace PrinoRia
{
    [ComVisible(true)]
    public class okiRibbon : IRibbonExtensibility
    {
        public okiRibbon()
        {
        }

        public string GetCustomUI(string ribbonID)
        {
            return "<customUI xmlns=\"http://schemas.microsoft.com/office/2009/07/customui\" onLoad=\"Ribbon_Load\"></customUI>";
        }

        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            PrinoRiaAddIn.m_Ribbon = ribbonUI;
        }
    }
}
