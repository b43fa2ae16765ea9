/*
 * Reads one sign-in method element from XML into read-only values. These are the method and type
 * attributes and a display name, which falls back to the method when the element text is empty. A
 * Hide flag is set for methods on a fixed removal list. A missing attribute leaves Method or Type
 * null.
 */
using System;
using System.Xml.Linq;

namespace Fennovan.JalsaVel.Reader
{
    public class SignInMethodDescriptor
    {
        public string Method { get { return m_method; } }
        public string Type { get { return m_type; } }
        public string Name { get { return m_name; } }
        public bool Hide { get { return m_hide; } }

        // Example: <signInMethod method="adobe" type="lc-without-device-limit">Adobe ID</signInMethod>
        public SignInMethodDescriptor(XElement signInElement)
        {
            if (signInElement == null)
            {
                throw new ArgumentNullException("Parametr 'signInElement' should not be null.");
            }

            XAttribute methodAttribute = signInElement.Attribute("method");
            if (methodAttribute != null)
            {
                m_method = methodAttribute.Value;
            }

            XAttribute typeAttribute = signInElement.Attribute("type");
            if (typeAttribute != null)
            {
                m_type = typeAttribute.Value;
            }

            m_name = signInElement.Value;
            if (string.IsNullOrEmpty(m_name))
            {
                m_name = m_method;
            }

            m_hide = false; // Default

            #region hide given sign ins
            foreach (string method in s_removeMethods)
            {
                // The comparison ignores case, so "ANONYMOUS" is hidden too. A null method
                // compares as less than every entry and is never hidden.
                if (String.Compare(m_method, method, true) == 0)
                {
                    m_hide = true;
                }
            }
            #endregion
        }

        private readonly string m_method;
        private readonly string m_type;
        private readonly string m_name;
        private readonly bool m_hide;

        /// <summary>
        /// Method names whose sign-in option is marked hidden.
        /// </summary>
        private static string[] s_removeMethods = new string[] { "anonymous", "Google" };
    }
}
