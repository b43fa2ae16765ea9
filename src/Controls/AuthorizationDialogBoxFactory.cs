using System.Windows;

namespace Fennovan.JalsaVel.Controls
{
    /// <summary>
    /// Makes a new authorization dialog, owned by the given window, each time the controller
    /// shows one.
    /// </summary>
    public abstract class AuthorizationDialogBoxFactory
    {
        private readonly Window m_ownerWindow;

        protected AuthorizationDialogBoxFactory(Window ownerWindow)
        {
            m_ownerWindow = ownerWindow;
        }

        protected Window OwnerWindow
        {
            get { return m_ownerWindow; }
        }

        public abstract AuthorizationDialogBox CreateNewInstance();
    }
}
