/*
 * The Remove button of a licence key: hands the bound key to the window.
 */
using System;
using System.Windows.Input;
using Infralution.Licensing;

namespace LicenseManager
{
    public class DeleteLicenseKeyCommand : ICommand
    {
        private readonly MainWindow _window;

        public DeleteLicenseKeyCommand(MainWindow window)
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
            _window.DeleteLicenseKey(parameter as LicenseKey);
        }
    }
}
