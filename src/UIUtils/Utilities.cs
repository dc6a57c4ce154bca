/*
 * UI helpers: a message box whose caption falls back to the product name, instrument display names
 * from resources, and a search of an exception chain.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

using Resources = QuantAnalysis.Properties.Resources;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIUtils
{
    public static class Utilities
    {
        public static DialogResult ShowMessage(IWin32Window owner, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, message, caption ?? Application.ProductName, buttons, icon);
        }

        public static string GetInstrumentTypeDisplayName(InstrumentType instrumentType)
        {
            // The key is InstrumentType_ plus the value's text, e.g. InstrumentType_Liquid; a
            // missing resource gives null.
            return Resources.ResourceManager.GetString("InstrumentType_" + instrumentType, CultureInfo.CurrentUICulture);
        }

        public static bool IsKnownException(Exception ex, Type[] types)
        {
            // Checks the exception and then each inner one, true at the first instance of any
            // given type, subclasses included; a null exception gives false.
            for (; null != ex; ex = ex.InnerException)
                foreach (Type type in types)
                    if (type.IsInstanceOfType(ex))
                        return true;
            return false;
        }
    }
}
