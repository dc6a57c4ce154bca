/*
 * Shows a form of the given type for a set time: Show creates it through its parameterless
 * constructor, makes it topmost only for TopMostMode.Always, paints it at once with Update, and
 * starts a Windows Forms timer whose tick disposes timer and window together.
 */
using System;
using System.Windows.Forms;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIUtils
{
    public class SplashScreen : IDisposable
    {
        private Form m_window;
        private Timer m_timer;

        public void Show(Type windowType, int milliseconds, TopMostMode topMostMode)
        {
            m_window = (Form)Activator.CreateInstance(windowType);
            m_window.TopMost = TopMostMode.Always == topMostMode;
            m_window.Show();
            m_window.Update();
            m_timer = new Timer();
            m_timer.Interval = milliseconds;
            m_timer.Tick += delegate { Dispose(); };
            m_timer.Start();
        }

        /// <summary>
        /// Disposing the timer stops it, so the tick fires only once; calling Dispose earlier
        /// closes the window sooner.
        /// </summary>
        public void Dispose()
        {
            if (null != m_timer)
                m_timer.Dispose();
            if (null != m_window)
                m_window.Dispose();
        }
    }
}
