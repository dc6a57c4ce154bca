/*
 * Add-in contract: Initialize receives the UI state, and Dispose ends the add-in.
 */
using System;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIF
{
    public interface IAddIn : IDisposable
    {
        void Initialize(IUIState uiState);
    }
}
