/*
 * Runs a measurement start and finish for one operation name and checks the shared log file for
 * the DEBUG line tagged MEDICAO, a total shown as two-digit time fields, and the timer frequency
 * line.
 */
using System.IO;
using Xunit;

namespace SharedUtils.Tests
{
    public class StopWatchMeasureTests
    {
        [Fact]
        public void Medicao_GravaNoLogAOperacaoESeuTotal()
        {
            StopWatchMeasure.DisplayTimerProperties();
            StopWatchMeasure.IniciarLogMedicao("EnvioLote-42");
            StopWatchMeasure.FinalizarLogMedicao("EnvioLote-42");

            Assert.Equal(Path.Combine(Dados.Pasta, "SharedUtils.log"), Dados.ArquivoDoLog);
            var log = Dados.Log();
            Assert.Matches(@"DEBUG .*\[MEDICAO\] - MEDICAO Iniciando operacao EnvioLote-42", log);
            Assert.Matches(@"Finalizando operacao EnvioLote-42 total \d\d:\d\d:\d\d", log);
            Assert.Contains("Timer frequency in ticks per second", log);
        }
    }
}
