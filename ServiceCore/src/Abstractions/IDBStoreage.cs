namespace ServiceCore.Abstractions
{
    /// <summary>
    /// A LiteDB store that can let go of its file, so that it can be copied or replaced, and open
    /// it again.
    /// </summary>
    public interface IDBStoreage
    {
        void CloseCurrentDbFile();
        void LoadCurrentDbFile();
    }
}
