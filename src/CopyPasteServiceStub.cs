/*
 * Holds clipboard text in a settable property, touching no system clipboard.
 */
namespace Services
{
    public class CopyPasteServiceStub : ICopyPasteService
    {
        public string? Text { get; set; }
    }
}
