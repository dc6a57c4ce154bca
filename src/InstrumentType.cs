/*
 * The instrument kinds that NumericFormat and PresentationState are created with.
 */
namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public enum InstrumentType
    {
        Unknown,
        Liquid,
        Liquid2d
    }
}
