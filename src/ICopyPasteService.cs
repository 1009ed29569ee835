/*
 * Declares a single readable and writable Text string for copy and paste.
 */
namespace Services
{
    public interface ICopyPasteService
    {
        string Text
        {
            get;
            set;
        }
    }
}
