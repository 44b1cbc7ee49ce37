using System;
using System.IO;
using Xunit;

namespace SharedUtils.Tests
{
    /// <summary>
    /// Tests of SplitDirUtils, which resolves a file name under a root folder. An existing file is
    /// found in the root first, then in the year folder; otherwise a new name goes under year and
    /// month. Each instance works in its own temporary root, deleted with its contents in Dispose.
    /// </summary>
    public class SplitDirUtilsTests : IDisposable
    {
        readonly string raiz = Path.Combine(Path.GetTempPath(), "splitdir-" + Guid.NewGuid().ToString("N"));
        readonly string ano = DateTime.Now.Year.ToString();
        /// <summary>
        /// The month is not zero-padded, so March gives folder 3.
        /// </summary>
        readonly string mes = DateTime.Now.Month.ToString();

        public SplitDirUtilsTests() { Directory.CreateDirectory(raiz); }

        public void Dispose() { Directory.Delete(raiz, true); }

        [Fact]
        public void SplitDir_ArquivoNovoVaiParaAnoMesEDeleteApaga()
        {
            var split = new SplitDirUtils("nota.xml", raiz, true);
            // The test writes straight into this path, so construction with true must leave the
            // year and month folders in place; FileExists reflects the disk at construction.
            Assert.Equal(Path.Combine(raiz, ano, mes, "nota.xml"), split.FullName);
            Assert.False(split.FileExists);

            File.WriteAllText(split.FullName, "<x/>");
            var achado = new SplitDirUtils("nota.xml", raiz, true);
            Assert.True(achado.FileExists);

            // Delete removes the file and also clears FileExists on the same instance.
            achado.Delete();
            Assert.False(File.Exists(split.FullName));
            Assert.False(achado.FileExists);
        }

        [Fact]
        public void SplitDir_ProcuraNaPastaDepoisNoAnoESemSepararFicaNaPasta()
        {
            File.WriteAllText(Path.Combine(raiz, "plano.xml"), "");
            var plano = new SplitDirUtils("plano.xml", raiz, true);
            Assert.Equal(Path.Combine(raiz, "plano.xml"), plano.FullName);
            Assert.True(plano.FileExists);

            Directory.CreateDirectory(Path.Combine(raiz, ano));
            File.WriteAllText(Path.Combine(raiz, ano, "anual.xml"), "");
            var anual = new SplitDirUtils("anual.xml", raiz, true);
            Assert.Equal(Path.Combine(raiz, ano, "anual.xml"), anual.FullName);
            Assert.True(anual.FileExists);

            // With false the root is used as is; a null name gives an empty FullName.
            var semSeparar = new SplitDirUtils("outro.xml", raiz, false);
            Assert.Equal(Path.Combine(raiz, "outro.xml"), semSeparar.FullName);
            Assert.False(semSeparar.FileExists);

            var semNome = new SplitDirUtils(null, raiz, true);
            Assert.Equal(string.Empty, semNome.FullName);
        }
    }
}
