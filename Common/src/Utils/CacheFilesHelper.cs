/*
 * Reads, appends to and deletes text files in a shared cache directory and logs failures through
 * the injected logger. Each method rebuilds the same directory path itself, so the three methods
 * stay in step only while their path literals match. AppendToFile and ReadAllFileLine work
 * together as a store with one line per entry, and ClearFile resets that store.
 */
using Common.Abstractions;
using System;
using System.IO;
using System.Text;

namespace Common.Utils
{
    /// <summary>
    /// Stores cache files under CommonApplicationData/FENRINIX/lanrabex2/Cache. Each method creates
    /// that directory on demand. File errors are logged as warnings rather than thrown.
    /// </summary>
    public class CacheFilesHelper
    {
        private const string LOG_GROUP = "CacheFilesHelper";
        private readonly ISimpleLogger logger;

        public CacheFilesHelper(ISimpleLogger logger)
        {
            this.logger = logger;
        }


        /// <summary>
        /// 把内容追加到文件, 文件名的绝对路径 => {CommonApplicationData}\FENRINIX\lanrabex2\Cache\{fileName}
        /// </summary>
        public void AppendToFile(string fileName, string content)
        {
            string cachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "FENRINIX", "lanrabex2", "Cache");
            string fileNamePath = Path.Combine(cachePath, fileName);

            // Directory creation is outside the try, so a failure here, such as missing
            // permission, reaches the caller instead of being logged.
            if (!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }

            // AppendLine after content makes each call add one line, which ReadAllFileLine later
            // returns as one array entry as long as content has no line breaks of its own.
            var builder = new StringBuilder(content);
            builder.AppendLine();

            try
            {
                File.AppendAllText(fileNamePath, builder.ToString());
            }
            catch (Exception e)
            {
                logger.Warning($"AppendToFile {fileName} failed!", LOG_GROUP, e);
            }
        }

        /// <summary>
        /// 把文件每行都读取出来, 文件名的绝对路径 => {CommonApplicationData}\FENRINIX\lanrabex2\Cache\{fileName}
        /// </summary>
        public string[] ReadAllFileLine(string fileName)
        {
            string cachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "FENRINIX", "lanrabex2", "Cache");
            string fileNamePath = Path.Combine(cachePath, fileName);

            logger.Verbose($"CacheFilesHelper.ReadAllFileLine {fileNamePath}", LOG_GROUP);

            if (!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }

            try
            {
                // A missing file raises FileNotFoundException here, so a cache that doesn't exist
                // yet reads as an empty array after a logged warning.
                return File.ReadAllLines(fileNamePath);
            }
            catch (Exception e)
            {
                logger.Warning($"ReadAllFileLine {fileName} failed!", LOG_GROUP, e);
                return new string[0];
            }
        }

        /// <summary>
        /// 清空文件内容
        /// </summary>
        public void ClearFile(string fileName)
        {
            string cachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "FENRINIX", "lanrabex2", "Cache");
            string fileNamePath = Path.Combine(cachePath, fileName);

            if (!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }

            try
            {
                // Clearing deletes the file instead of truncating it; File.Delete does not throw
                // when the file is absent, so clearing twice is harmless.
                File.Delete(fileNamePath);
            }
            catch (Exception e)
            {
                logger.Warning($"ClearFile {fileName} failed!", LOG_GROUP, e);
            }
        }
    }
}
