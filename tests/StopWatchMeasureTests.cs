using System.IO;
using System.Linq;
using log4net.Appender;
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

            var arquivo = log4net.LogManager.GetRepository(typeof(BaseUtils).Assembly).GetAppenders().OfType<FileAppender>().Single().File;
            Assert.Equal(Path.Combine(Dados.Pasta, "SharedUtils.log"), arquivo);
            string log;
            using (var leitor = new StreamReader(new FileStream(arquivo, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                log = leitor.ReadToEnd();
            Assert.Matches(@"DEBUG .*\[MEDICAO\] - MEDICAO Iniciando operacao EnvioLote-42", log);
            Assert.Matches(@"Finalizando operacao EnvioLote-42 total \d\d:\d\d:\d\d", log);
            Assert.Contains("Timer frequency in ticks per second", log);
        }
    }
}
