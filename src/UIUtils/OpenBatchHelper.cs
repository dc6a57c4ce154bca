/*
 * Opens a batch through the UI state under the wait cursor, restoring the earlier cursor in a
 * finally block so it returns even when opening throws.
 */
using System.Windows.Forms;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIF;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIUtils
{
    public static class OpenBatchHelper
    {
        public static void Do(IUIState uiState, string folder, string file)
        {
            Cursor cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                uiState.OpenBatch(folder, file);
            }
            finally
            {
                Cursor.Current = cursor;
            }
        }
    }
}
