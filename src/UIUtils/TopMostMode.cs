namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIUtils
{
    /// <summary>
    /// Always makes SplashScreen's window topmost; AllowAnyForm lets other forms cover it.
    /// </summary>
    public enum TopMostMode
    {
        AllowAnyForm,
        Always
    }
}
