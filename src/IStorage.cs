/*
 * Declares string storage by key, with a default supplied by the caller when loading.
 */
namespace Services
{
    public interface IStorage
    {
        string LoadString(string key, string defolt);
        void SaveString(string key, string value);
    }
}
