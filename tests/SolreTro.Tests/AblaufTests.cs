/*
 * Checks that a compilation written by Ablauf.Save reads back through Ablauf.Load with its names,
 * marks and rotation. A name saved without a folder comes back resolved against the file's folder.
 * A missing file is reported through ablImportItem's FileNotExistDetected flag.
 */
using System.IO;
using Xunit;

namespace SolreTro.Tests
{
    public class AblaufTests
    {
        [Fact]
        public void SavedCompilationLoadsBackWithRelativePathsAndMissingFiles()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                string bild = Path.Combine(folder, "bild.jpg");
                // The files only have to exist; empty content is enough.
                File.WriteAllText(bild, "");
                File.WriteAllText(Path.Combine(folder, "folie.mmf"), "");
                string mma = Path.Combine(folder, "test.mma");

                Ablauf.Save(mma, new[]
                {
                    new ablImportItem("Bild", true, 90, bild),
                    new ablImportItem("Folie", false, 0, "folie.mmf")
                });
                // The flag is static and stays set, so it is reset before every load that is
                // checked.
                ablImportItem.ResetFNED();
                var items = Ablauf.Load(mma);

                Assert.False(ablImportItem.FileNotExistDetected);
                Assert.Equal(2, items.Count);
                Assert.Equal("Bild", items[0].Bezeichnung);
                Assert.True(items[0].Markiert);
                Assert.Equal(90, items[0].VirtualRotation);
                Assert.Equal(bild, items[0].Path);
                Assert.Equal("Folie", items[1].Bezeichnung);
                Assert.False(items[1].Markiert);
                // The entry saved as a bare name comes back resolved against the folder of the
                // .mma file.
                Assert.Equal(Path.Combine(folder, "folie.mmf"), items[1].Path);

                // Overwrites the same .mma with one entry whose file was never created.
                Ablauf.Save(mma, new[] { new ablImportItem("Fehlt", false, 0, Path.Combine(folder, "fehlt.jpg")) });
                ablImportItem.ResetFNED();
                items = Ablauf.Load(mma);

                Assert.True(ablImportItem.FileNotExistDetected);
                Assert.False(items[0].FileExists);
            }
            finally
            {
                // Recursive delete runs even when an assertion fails, removing the temp folder and
                // its files.
                Directory.Delete(folder, true);
            }
        }
    }
}
