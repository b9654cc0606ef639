namespace Zalbevan.Tests
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Text;

    using Xunit;

    public class FileHelpersTests
    {
        [Fact]
        public void ConfigurationFileIsSavedAndReadBack()
        {
            var filePath = Path.Combine(TestPaths.NewTemporaryDirectory(), "settings.ini");
            var configuration = new ConfigurationFile(filePath);
            configuration.SetString("Device", "Name", "left = right");
            configuration.SetInt32("Device", "Port", 8080);
            configuration.SetBoolean("Options", "Enabled", true);
            // A group named again in another case, and a group nested in another by its name.
            configuration.SetInt32("device", "Baud", 9600);
            configuration.SetString("Device.Sub", "Mode", "fast");

            var readBack = new ConfigurationFile(filePath);
            Assert.True(readBack.Load());

            Assert.Equal("left = right", readBack.GetString("device", "NAME", null));
            Assert.Equal(8080, readBack.GetInt32("Device", "Port", 0));
            Assert.Equal(9600, readBack.GetInt32("Device", "Baud", 0));
            Assert.Equal("fast", readBack.GetString("Device.Sub", "Mode", null));
            Assert.True(readBack.GetBoolean("Options", "Enabled", false));
            Assert.Equal("none", readBack.GetString("Options", "Missing", "none"));
        }

        [Fact]
        public void ConfigurationFileParsingRules()
        {
            var directory = TestPaths.NewTemporaryDirectory();
            var filePath = Path.Combine(directory, "settings.ini");
            File.WriteAllText(filePath, "Loose = before any group\r\n# a comment\n  [ Group ]  \n  Key =  a=b  \nNumber=12a\nno separator\n");

            var configuration = new ConfigurationFile(filePath);
            Assert.True(configuration.Load());
            Assert.Equal("before any group", configuration.GetString("", "Loose", null));
            Assert.Equal("a=b", configuration.GetString("Group", "Key", null));
            Assert.Equal(5, configuration.GetInt32("Group", "Number", 5));
            Assert.Null(configuration.GetString("Group", "# a comment", null));
            Assert.Null(configuration.GetString("Group", "no separator", null));

            // A key given twice (in any case) and a missing file don't load.
            File.WriteAllText(filePath, "[G]\nKey=1\nKEY=2\n");
            Assert.False(configuration.Load());
            Assert.False(new ConfigurationFile(Path.Combine(directory, "missing.ini")).Load());
        }

        [Fact]
        public void FolderIsZippedAndExtracted()
        {
            var source = TestPaths.NewTemporaryDirectory();
            File.WriteAllText(Path.Combine(source, "a.txt"), "first");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "second");
            var zipFilePath = Path.Combine(TestPaths.NewTemporaryDirectory(), "folder.zip");
            var target = TestPaths.NewTemporaryDirectory();

            Assert.True(ZipHelpers.ZipDirectory(zipFilePath, source, false));
            Assert.True(ZipHelpers.ExtractToDirectory(zipFilePath, target));

            Assert.Equal("second", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
            Assert.Equal("first", ZipHelpers.ExtractTextFile(zipFilePath, "a.txt"));
            Assert.False(ZipHelpers.ExtractToDirectory(Path.Combine(target, "missing.zip"), target));
        }

        [Theory]
        [InlineData("../outside.txt")]
        [InlineData("sub\\..\\..\\outside.txt")]
        [InlineData("/outside.txt")]
        [InlineData("C:outside.txt")]
        public void ZipEntriesLeadingOutOfTheTargetExtractNothing(String entryName)
        {
            var directory = TestPaths.NewTemporaryDirectory();
            var zipFilePath = Path.Combine(directory, "evil.zip");
            using (var archive = ZipFile.Open(zipFilePath, ZipArchiveMode.Create))
            {
                Write(archive, "inside.txt");
                Write(archive, entryName);
            }

            var target = Path.Combine(directory, "target", "deeper");
            Directory.CreateDirectory(target);

            Assert.False(ZipHelpers.ExtractToDirectory(zipFilePath, target));
            Assert.Empty(Directory.GetFiles(Path.Combine(directory, "target"), "*", SearchOption.AllDirectories));
            Assert.Single(Directory.GetFiles(directory));
        }

        private static void Write(ZipArchive archive, String entryName)
        {
            using (var writer = new StreamWriter(archive.CreateEntry(entryName).Open()))
            {
                writer.Write("content of a zip entry");
            }
        }

        [Fact]
        public void EncryptedFilesAndXorStreamsReadBackWithTheSameKeyOnly()
        {
            var directory = TestPaths.NewTemporaryDirectory();
            var filePath = Path.Combine(directory, "secret.bin");
            const String text = "Zalbevan secret: äöü ✓";

            Assert.True(SimpleEncryption.WriteToFile(text, filePath));
            Assert.NotEqual(Encoding.UTF8.GetBytes(text), File.ReadAllBytes(filePath));
            Assert.Equal(text, SimpleEncryption.ReadStringFromFile(filePath));
            Assert.NotEqual(text, SimpleEncryption.ReadStringFromFile(filePath, 12345));
            Assert.Null(SimpleEncryption.ReadStringFromFile(Path.Combine(directory, "missing.bin")));

            var bytes = Encoding.UTF8.GetBytes(text);
            var streamPath = Path.Combine(directory, "xor-1234.dat");
            using (var stream = new XorFileStream(streamPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                stream.Write((Byte[])bytes.Clone(), 0, bytes.Length);
            }

            Assert.NotEqual(bytes, File.ReadAllBytes(streamPath));
            using (var stream = new XorFileStream(streamPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var read = new Byte[bytes.Length];
                Assert.Equal(bytes.Length, stream.Read(read, 0, read.Length));
                Assert.Equal(bytes, read);
            }
        }
    }
}
