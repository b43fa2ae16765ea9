using System;
using System.Collections.Generic;
using System.Globalization;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    /// <summary>
    /// A named value of type T. The property type is "string", "boolean", "int", "long" or "double"
    /// after T; the value is written in the invariant culture, so the text does not depend on the
    /// user's locale.
    /// </summary>
    public class AnalyticsData<T> : IAnalyticsData
    {
        private static readonly string s_typeName;

        private readonly string m_name;
        private readonly T m_value;

        public string Name
        {
            get { return m_name; }
        }

        static AnalyticsData()
        {
            Dictionary<Type, string> typeNames = new Dictionary<Type, string>
            {
                { typeof(string), "string" },
                { typeof(bool), "boolean" },
                { typeof(int), "int" },
                { typeof(long), "long" },
                { typeof(double), "double" }
            };

            if (!typeNames.TryGetValue(typeof(T), out s_typeName))
                s_typeName = typeof(T).Name.ToLowerInvariant();
        }

        public AnalyticsData(string name, T value)
        {
            m_name = name;
            m_value = value;
        }

        public JsonAnalyticsProperty GenerateJsonAnalyticsProperty()
        {
            return new JsonAnalyticsProperty()
            {
                Type = s_typeName,
                Value = FormatValue()
            };
        }

        /// <summary>
        /// Booleans are written as "true"/"false"; a null value gives an empty string.
        /// </summary>
        private string FormatValue()
        {
            object value = m_value;

            if (value is bool)
                return (bool)value ? "true" : "false";

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
