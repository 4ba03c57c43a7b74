/*
 * The Deactivate button of an authentication: hands the bound authentication to the window.
 */
using System;
using System.Windows.Input;
using Infralution.Licensing;

namespace LicenseManager
{
    /// <summary>
    /// Binds a button to MainWindow.DeactivateAuthentication; it is always enabled, so CanExecute
    /// never changes and the event keeps no handlers.
    /// </summary>
    public class DeactivateAuthenticationCommand : ICommand
    {
        private readonly MainWindow _window;

        public DeactivateAuthenticationCommand(MainWindow window)
        {
            _window = window;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // A parameter that isn't an Authentication reaches the window as null through the as
            // cast.
            _window.DeactivateAuthentication(parameter as Authentication);
        }
    }
}
