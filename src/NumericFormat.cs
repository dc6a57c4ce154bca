/*
 * Number display settings tied to an instrument type, of which only the double format is exposed.
 */
namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public class NumericFormat
    {
        private InstrumentType m_instrumentType;
        /// <summary>
        /// Up to four decimals with trailing zeros dropped: 1.23456 shows as 1.2346, and 2.0 shows
        /// as 2.
        /// </summary>
        private string m_doubleFormat = "0.####";

        public NumericFormat(InstrumentType instrumentType)
        {
            m_instrumentType = instrumentType;
        }

        public InstrumentType InstrumentType
        {
            get { return m_instrumentType; }
        }

        public string DoubleFormat
        {
            get { return m_doubleFormat; }
        }
    }
}
