using System;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// An integer setting kept between a minimum and a maximum; a value outside the range is
    /// stored as the nearest bound.
    /// </summary>
    public class IndividualRangeSetting
    {
        private readonly int m_minimum;
        private readonly int m_maximum;
        private int m_setting;

        public int Setting
        {
            get { return m_setting; }
            set { m_setting = Math.Min(m_maximum, Math.Max(m_minimum, value)); }
        }

        public bool IsSettingAtMax
        {
            get { return m_setting >= m_maximum; }
        }

        public bool IsSettingAtMin
        {
            get { return m_setting <= m_minimum; }
        }

        public IndividualRangeSetting(int minimum, int maximum, int setting)
        {
            m_minimum = minimum;
            m_maximum = maximum;
            Setting = setting;
        }
    }
}
