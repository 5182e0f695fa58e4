/*
 * Key-to-text lookup behind TextCatalog; null means the key has none.
 */
namespace ObdaRix.Text;

public interface ITextSource
{
    string? Find(string key);
}
