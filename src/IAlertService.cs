/*
 * Declares async alerts: one with a single cancel button, and one with accept and cancel buttons
 * that returns a bool.
 */
using System.Threading.Tasks;

namespace Services
{
    public interface IAlertService
    {
        Task DisplayAlert(string title, string message, string cancel);
        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);
    }
}
