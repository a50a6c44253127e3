/*
 * An ICommand that can also be checked and run without a parameter, with the work returned as a
 * Task.
 */
namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System.Threading.Tasks;
    using System.Windows.Input;

    public interface IAsyncCommand : ICommand
    {
        bool CanExecute();

        Task ExecuteAsync();
    }
}
