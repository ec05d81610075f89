// Stand-in for the dialog library's interface of a window that a command can close.
namespace Pelco.Phoenix.Common.Interfaces
{
    public interface ICloseable
    {
        bool? DialogResult { get; set; }

        void Close();
    }
}
