/*
 * Declares an async file-open dialog that takes an extension and a filter and returns a string.
 */
using System.Threading.Tasks;

namespace Services
{
    public interface ISystemDialogs
    {
        Task<string> OpenFileDialog(string dotExt, string filter);
    }
}
