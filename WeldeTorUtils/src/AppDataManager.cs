/*
 * Stores one serializable object per instance as an encrypted file under the current user's
 * roaming application data folder, with an optional backup copy alongside it. SaveData serializes
 * the object either to indented UTF-8 JSON or to DataContract binary XML, encrypts the bytes with
 * EncryptionHelper and writes them. LoadData reverses those steps and falls back to the backup
 * file when the main file cannot be read. The format is fixed at construction by the file
 * extension, and the save and load code branches on that extension. The static helpers take a
 * company and app name instead of an instance and work on the same folder layout.
 */
using Newtonsoft.Json;
using SwiftEncryption.Encryption;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace WeldeTor.Utils
{
    /// <summary>
    /// Утилита для работы с данными в AppData текущего пользователя
    /// </summary>
    public class AppDataManager
    {
        /// <summary>
        /// Stored without an extension; the path properties append the extension, so a name like
        /// "settings" becomes "settings.json" or "settings.bin".
        /// </summary>
        private readonly string _fileName;
        /// <summary>
        /// Either "json" or "bin"; SaveData and LoadData compare against "json" to pick the
        /// serializer, so both sides must use the same constructor flag.
        /// </summary>
        private readonly string _fileExtension;
        private readonly string _appDataDirectory;

        /// <summary>
        /// Both paths are rebuilt on every access from the readonly fields; for fileName "settings"
        /// with JSON they end in "settings.json" and "settings_backup.json".
        /// </summary>
        private string _filePath => Path.Combine(_appDataDirectory, $"{_fileName}.{_fileExtension}");
        private string _backupPath => Path.Combine(_appDataDirectory, $"{_fileName}_backup.{_fileExtension}");

        /// <summary>
        /// Инициализация менеджера данных
        /// </summary>
        /// <param name="fileName">Имя файла без расширения</param>
        /// <param name="useJson">true - JSON, false - бинарный формат</param>
        public AppDataManager(string fileName, bool useJson = true)
        {
            // Whitespace-only names are rejected too, since they would produce a file named just
            // ".json".
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentException("Имя файла не может быть пустым", nameof(fileName));

            _fileName = fileName;
            _fileExtension = useJson ? "json" : "bin";

            // Создаем путь в AppData текущего пользователя
            _appDataDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "SampleCompany", "Koe"
            );
        }

        /// <summary>
        /// Инициализация с дополнительными параметрами
        /// </summary>
        /// <param name="fileName">Имя файла без расширения</param>
        /// <param name="companyName">Название компании (для подпапки)</param>
        /// <param name="appName">Название приложения (для подпапки)</param>
        /// <param name="useJson">true - JSON, false - бинарный формат</param>
        public AppDataManager(string fileName, string companyName, string appName, bool useJson = true)
        {
            // companyName and appName are passed straight into Path.Combine and are not checked
            // here.
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentException("Имя файла не может быть пустым", nameof(fileName));

            _fileName = fileName;
            _fileExtension = useJson ? "json" : "bin";

            // Создаем путь в AppData с дополнительными подпапками
            _appDataDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                companyName, appName
            );
        }

        /// <summary>
        /// Сохраняет объект в файл (в AppData)
        /// </summary>
        public void SaveData<T>(T dataObject, bool createBackup = true)
        {
            try
            {
                // Создаем папку если её нет
                Directory.CreateDirectory(_appDataDirectory);

                byte[] dataBytes;

                // Both branches yield plain bytes, so the encryption and file-writing steps below
                // are shared by the two formats.
                if (_fileExtension == "json")
                {
                    // Сериализуем в JSON
                    string jsonString = JsonConvert.SerializeObject(dataObject, Newtonsoft.Json.Formatting.Indented);
                    dataBytes = Encoding.UTF8.GetBytes(jsonString);
                }
                else
                {
                    // Сериализуем в бинарный формат
                    using (var memoryStream = new MemoryStream())
                    {
                        // The serializer is created per call for the concrete T, so the stored
                        // type must be loadable as the same T in LoadData.
                        var serializer = new DataContractSerializer(typeof(T));
                        using (var writer = XmlDictionaryWriter.CreateBinaryWriter(memoryStream))
                        {
                            serializer.WriteObject(writer, dataObject);
                            // The writer is flushed and disposed before ToArray, so the memory
                            // stream holds the complete binary XML when it is copied out.
                            writer.Flush();
                        }
                        dataBytes = memoryStream.ToArray();
                    }
                }

                // Шифруем данные
                byte[] encryptedBytes = EncryptionHelper.EncryptData(dataBytes);

                // Создаем резервную копию если нужно
                if (createBackup && File.Exists(_filePath))
                {
                    // The copy runs before the new bytes are written, so the backup holds the
                    // previous saved version; with createBackup false, the old backup is left
                    // unchanged.
                    File.Copy(_filePath, _backupPath, true);
                }

                // Сохраняем зашифрованные данные
                File.WriteAllBytes(_filePath, encryptedBytes);
            }
            catch (Exception ex)
            {
                // Any failure, including a serialization or encryption error, surfaces as an
                // IOException with the original exception kept as InnerException.
                throw new IOException($"Ошибка сохранения данных в файл {_fileName}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Загружает объект из файла (читает из AppData)
        /// </summary>
        public T LoadData<T>() where T : new()
        {
            try
            {
                // A missing file is not an error; callers get a fresh T from its parameterless
                // constructor, which is why T is constrained to new().
                if (!File.Exists(_filePath))
                    return new T();

                byte[] encryptedBytes = File.ReadAllBytes(_filePath);
                // The file is decrypted in full before any parsing, so a damaged or foreign file
                // fails here or in deserialization and goes to the backup path below.
                byte[] decryptedBytes = EncryptionHelper.DecryptData(encryptedBytes);

                if (_fileExtension == "json")
                {
                    string jsonString = Encoding.UTF8.GetString(decryptedBytes);
                    return JsonConvert.DeserializeObject<T>(jsonString);
                }
                else
                {
                    using (var memoryStream = new MemoryStream(decryptedBytes))
                    using (var reader = XmlDictionaryReader.CreateBinaryReader(memoryStream, XmlDictionaryReaderQuotas.Max))
                    {
                        var serializer = new DataContractSerializer(typeof(T));
                        return (T)serializer.ReadObject(reader);
                    }
                }
            }
            catch (Exception)
            {
                // Reached for any exception from the main file (read, decrypt or deserialize). A
                // readable backup is returned instead. If the backup also fails, an IOException is
                // thrown. If there is no backup, the method returns defaults, so corrupt data with
                // no backup is reported as a new T.
                if (File.Exists(_backupPath))
                {
                    try
                    {
                        byte[] encryptedBackupBytes = File.ReadAllBytes(_backupPath);
                        byte[] decryptedBackupBytes = EncryptionHelper.DecryptData(encryptedBackupBytes);

                        if (_fileExtension == "json")
                        {
                            string jsonString = Encoding.UTF8.GetString(decryptedBackupBytes);
                            return JsonConvert.DeserializeObject<T>(jsonString);
                        }
                        else
                        {
                            using (var memoryStream = new MemoryStream(decryptedBackupBytes))
                            using (var reader = XmlDictionaryReader.CreateBinaryReader(memoryStream, XmlDictionaryReaderQuotas.Max))
                            {
                                var serializer = new DataContractSerializer(typeof(T));
                                return (T)serializer.ReadObject(reader);
                            }
                        }
                    }
                    catch (Exception backupEx)
                    {
                        throw new IOException($"Не удалось восстановить данные из резервной копии {_fileName}: {backupEx.Message}", backupEx);
                    }
                }

                // Same result as a missing file, so callers cannot tell "never saved" from
                // "unreadable, no backup".
                return new T();
            }
        }

        /// <summary>
        /// Проверяет существование файла с данными
        /// </summary>
        public bool DataExists()
        {
            // Only the main file counts; an instance with just a backup file reports false here.
            return File.Exists(_filePath);
        }

        /// <summary>
        /// Удаляет файл с данными и резервную копию
        /// </summary>
        public void DeleteData()
        {
            try
            {
                // The main file is removed first; if that throws, the backup deletion is not
                // attempted.
                if (File.Exists(_filePath))
                    File.Delete(_filePath);

                if (File.Exists(_backupPath))
                    File.Delete(_backupPath);
            }
            catch (Exception ex)
            {
                throw new IOException($"Ошибка удаления данных {_fileName}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Получает путь к файлу с данными
        /// </summary>
        public string GetDataFilePath()
        {
            return _filePath;
        }

        /// <summary>
        /// Получает размер файла с данными
        /// </summary>
        public long GetDataFileSize()
        {
            // A missing file and an empty file both report 0.
            if (File.Exists(_filePath))
            {
                FileInfo fileInfo = new FileInfo(_filePath);
                return fileInfo.Length;
            }
            return 0;
        }

        /// <summary>
        /// Создает резервную копию данных
        /// </summary>
        public void CreateBackup()
        {
            try
            {
                // With no main file nothing happens and no exception is raised.
                if (File.Exists(_filePath))
                {
                    Directory.CreateDirectory(_appDataDirectory);
                    File.Copy(_filePath, _backupPath, true);
                }
            }
            catch (Exception ex)
            {
                throw new IOException($"Ошибка создания резервной копии {_fileName}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Восстанавливает данные из резервной копии
        /// </summary>
        public bool RestoreFromBackup()
        {
            try
            {
                if (File.Exists(_backupPath))
                {
                    Directory.CreateDirectory(_appDataDirectory);
                    // Overwrites the main file with the backup bytes as they are; the result is
                    // read through LoadData, which decrypts them the same way.
                    File.Copy(_backupPath, _filePath, true);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw new IOException($"Ошибка восстановления из резервной копии {_fileName}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Статический метод для очистки старых данных
        /// </summary>
        public static void ClearOldData(string companyName, string appName, int daysToKeep)
        {
            // Works without an instance, so the folder is rebuilt from the same
            // ApplicationData/company/app layout used by the second constructor.
            try
            {
                string appDataPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    companyName, appName
                );

                if (Directory.Exists(appDataPath))
                {
                    // Only top-level files matching the backup naming pattern are considered; main
                    // data files are never touched.
                    string[] backupFiles = Directory.GetFiles(appDataPath, "*_backup.*");
                    foreach (string backupFile in backupFiles)
                    {
                        FileInfo fileInfo = new FileInfo(backupFile);
                        // With daysToKeep 7, a backup last written more than seven days before the
                        // current local time is deleted; daysToKeep 0 removes every backup older
                        // than now.
                        if (fileInfo.LastWriteTime < DateTime.Now.AddDays(-daysToKeep))
                        {
                            fileInfo.Delete();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only written to the console; files deleted before the failure stay
                // deleted and the rest of the loop is skipped.
                Console.WriteLine($"Ошибка очистки старых данных: {ex.Message}");
            }
        }

        /// <summary>
        /// Получает размер всей папки с данными приложения
        /// </summary>
        public static long GetTotalAppDataSize(string companyName, string appName)
        {
            try
            {
                string appDataPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    companyName, appName
                );

                if (!Directory.Exists(appDataPath))
                    return 0;

                long totalSize = 0;
                // Only files directly in the folder are summed; subfolders are not included.
                string[] files = Directory.GetFiles(appDataPath);

                foreach (string file in files)
                {
                    totalSize += new FileInfo(file).Length;
                }

                return totalSize;
            }
            catch
            {
                // Any failure gives 0, the same value as a missing or empty folder.
                return 0;
            }
        }
    }
}
