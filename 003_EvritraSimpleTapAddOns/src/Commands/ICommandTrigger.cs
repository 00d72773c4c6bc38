/*
 * Defines a contract for attaching a command trigger to a WPF element.
 */
namespace Evritra.SimpleTapAddOns.Commands
{
    using System.Windows;

    public interface ICommandTrigger
    {
        void Initialize(FrameworkElement source);
    }
}
