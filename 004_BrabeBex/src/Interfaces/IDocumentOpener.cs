namespace BrabeBex.Interfaces
{
    /// <summary>
    /// Opens a document in the platform's viewer: document is a file path, an address or the
    /// file's content in base64; fileName tells its type.
    /// </summary>
    public interface IDocumentOpener
    {
        void OpenDocument(string document, string fileName);
    }
}
