using System.Threading.Tasks;

namespace Common.Abstractions
{
    /// <summary>
    /// Backs the stored ports up to an archive and restores them from one.
    /// </summary>
    public interface ILiteDBImOrExManager
    {
        void BackupSpInfo(string fileName);
        Task RestoreSpInfo(string fileName);
    }
}
