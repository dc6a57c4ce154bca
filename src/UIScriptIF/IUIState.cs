/*
 * What scripts and add-ins reach: a script object, named string constants, and batch opening.
 */
namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIF
{
    public interface IUIState
    {
        object ScriptInterface { get; }

        string GetConstant(string name);

        void OpenBatch(string folder, string file);
    }
}
