/*
 * Base class for parsed link arguments; IsValid stays false until a subclass sets it after a
 * successful parse.
 */
namespace Fennovan.JalsaVel.Reader
{
    public abstract class FennovanLinkCommandArguments
    {
        private bool m_isValid;
        public bool IsValid
        {
            get { return m_isValid; }
            protected set { m_isValid = value; }
        }

        protected FennovanLinkCommandArguments()
        {
            this.m_isValid = false;
        }
    }
}
