/*
 * Tests the encryption helpers and the settings store built on them. EncryptionHelper must
 * round-trip text and files without leaving plain text behind, and must report Error instead of
 * throwing for foreign input or a missing file. The hardware ID must be the processor ID and the
 * board serial joined by a hyphen. Each AppDataManager test uses a fresh company folder under
 * ApplicationData, deleted in Dispose, and covers both file formats, falling back to the backup
 * when the main file is damaged, size totals and age-based cleanup.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using SwiftEncryption.Encryption;
using SwiftEncryption.Enums;
using SwiftEncryption.Hardware;
using WeldeTor.Utils;
using Xunit;

public class EncryptionTests
{
    [Fact]
    public void TextAndFilesRoundTripWithTheMachineKey()
    {
        var cipher = EncryptionHelper.Encrypt("пароль 123");
        Assert.Equal(EncryptionStatus.Seccess, cipher.StatusCode);
        Assert.NotEqual("пароль 123", cipher.Data);
        Assert.Equal("пароль 123", EncryptionHelper.Decrypt(cipher.Data).Data);

        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
        Assert.Equal(EncryptionStatus.Seccess, EncryptionHelper.EncryptToFile("секрет", path).StatusCode);
        Assert.DoesNotContain("секрет", File.ReadAllText(path));
        Assert.Equal("секрет", EncryptionHelper.DecryptFromFile(path).Data);
        File.Delete(path);
    }

    [Fact]
    public void ForeignTextAndMissingFilesGiveErrors()
    {
        Assert.Equal(EncryptionStatus.Error, EncryptionHelper.Decrypt("not a cipher").StatusCode);
        // Valid Base64 that Encrypt never produced also gives Error, not just text that fails to
        // decode.
        Assert.Equal(EncryptionStatus.Error, EncryptionHelper.Decrypt(Convert.ToBase64String(new byte[16])).StatusCode);
        Assert.Equal(EncryptionStatus.Error, EncryptionHelper.DecryptFromFile("/no/such/file").StatusCode);
    }

    [Fact]
    public void HardwareIdJoinsProcessorAndBoard()
    {
        var id = SerialNums.GetUniqueHardwareId();
        Assert.Equal(SerialNums.GetProcessorId() + "-" + SerialNums.GetMotherboardSerial(), id);
        Assert.False(string.IsNullOrEmpty(SerialNums.GetProcessorId()));
        Assert.False(string.IsNullOrEmpty(SerialNums.GetMotherboardSerial()));
    }
}

public class AppDataManagerTests : IDisposable
{
    public class Settings
    {
        public string Name { get; set; }
        public int Count { get; set; }
    }

    private readonly string _company = "SwiftHubTests-" + Guid.NewGuid().ToString("N");
    private string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), _company);

    public void Dispose()
    {
        if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void SavesEncryptedAndLoadsBack(bool json)
    {
        var manager = new AppDataManager("settings", _company, "app", json);
        // With no file yet, LoadData gives a default instance rather than null, so Count reads 0.
        Assert.Equal(0, manager.LoadData<Settings>().Count);

        manager.SaveData(new Settings { Name = "plain-name", Count = 3 });

        Assert.True(manager.DataExists());
        Assert.EndsWith(json ? "settings.json" : "settings.bin", manager.GetDataFilePath());
        Assert.DoesNotContain("plain-name", Encoding.UTF8.GetString(File.ReadAllBytes(manager.GetDataFilePath())));
        Assert.Equal(new FileInfo(manager.GetDataFilePath()).Length, manager.GetDataFileSize());
        var loaded = manager.LoadData<Settings>();
        Assert.Equal(("plain-name", 3), (loaded.Name, loaded.Count));
    }

    [Fact]
    public void DamagedFileFallsBackToTheBackup()
    {
        var manager = new AppDataManager("settings", _company, "app");
        manager.SaveData(new Settings { Count = 1 });
        manager.SaveData(new Settings { Count = 2 });
        File.WriteAllBytes(manager.GetDataFilePath(), new byte[] { 1, 2, 3 });

        // The second save left the first state in the backup, so with the main file replaced by
        // three junk bytes LoadData returns Count 1 from it.
        Assert.Equal(1, manager.LoadData<Settings>().Count);

        Assert.True(manager.RestoreFromBackup());
        Assert.Equal(1, manager.LoadData<Settings>().Count);
        // RestoreFromBackup kept the backup; deleting it here leaves the next damaged load nothing
        // to fall back on.
        File.Delete(Directory.GetFiles(Path.Combine(Folder, "app"), "*_backup.*").Single());
        File.WriteAllBytes(manager.GetDataFilePath(), new byte[] { 1, 2, 3 });
        Assert.Equal(0, manager.LoadData<Settings>().Count);
        Assert.False(manager.RestoreFromBackup());
    }

    [Fact]
    public void BackupsSizesAndCleanup()
    {
        var manager = new AppDataManager("settings", _company, "app");
        Assert.Equal(0, AppDataManager.GetTotalAppDataSize(_company, "app"));
        manager.SaveData(new Settings { Count = 1 }, createBackup: false);
        manager.CreateBackup();
        var backup = Directory.GetFiles(Path.Combine(Folder, "app"), "*_backup.*").Single();
        // The backup is a full copy, so the folder holds twice the data file's size.
        Assert.Equal(2 * manager.GetDataFileSize(), AppDataManager.GetTotalAppDataSize(_company, "app"));

        AppDataManager.ClearOldData(_company, "app", 7);
        Assert.True(File.Exists(backup));
        // A backup written moments ago survives a seven-day limit; once dated eight days back it
        // is removed, while the data file stays.
        File.SetLastWriteTime(backup, DateTime.Now.AddDays(-8));
        AppDataManager.ClearOldData(_company, "app", 7);
        Assert.False(File.Exists(backup));
        Assert.True(manager.DataExists());

        manager.DeleteData();
        Assert.False(manager.DataExists());
        // A missing file reports size 0 rather than throwing.
        Assert.Equal(0, manager.GetDataFileSize());
    }
}
