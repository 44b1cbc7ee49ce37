using System;
using Xunit;

namespace SharedUtils.Tests
{
    public class GerarChaveSPTests
    {
        static GerarChaveSP Chave(string tomador) => new GerarChaveSP
        {
            InscricaoPrestador = "12345",
            SerieRPS = "A",
            NumeroRPS = "99",
            DataEmissao = new DateTime(2024, 3, 5),
            TributacaoRPS = "T",
            StatusRPS = "N",
            ISSRetido = false,
            ValorServicos = 1234.5m,
            ValorDeducoes = 10m,
            CodigoServico = "2658",
            CPFCNPJTomador = tomador,
        };

        [Fact]
        public void Gerar_MontaAChaveComTomadorNulo()
        {
            // Expected layout: inscription to 8 digits, series padded with spaces to 5, number to
            // 12, yyyyMMdd date, T, N, F for ISS not retained, 1234.50 and 10.00 in cents to 15
            // digits each, code 2658 to 5 digits, then tomador type 0 and 14 zeros.
            Assert.Equal("00012345A    00000000009920240305TNF000000000123450000000000001000026580" + "00000000000000",
                Chave(null).Gerar());
        }

        [Theory]
        [InlineData("  ", "000000000000000")]
        [InlineData("12345678901", "100012345678901")]
        [InlineData("12345678000199", "212345678000199")]
        public void Gerar_TipoDoTomadorPeloTamanhoDoDocumento(string tomador, string fim)
        {
            var chave = Chave(tomador);
            chave.ISSRetido = true;
            var gerada = chave.Gerar();
            // The last 15 characters are the type digit (0 for blank, 1 for 11 digits, 2 for 14
            // digits) followed by the document padded to 14; retained ISS turns index 35 into T.
            Assert.Equal(fim, gerada.Substring(gerada.Length - 15));
            Assert.Equal('T', gerada[35]);
        }
    }
}
