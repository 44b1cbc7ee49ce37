/*
 * Logs how long a named operation takes, using one Stopwatch shared by the whole process.
 * IniciarLogMedicao must be called before FinalizarLogMedicao, which stops, logs and resets the
 * watch. Only one measurement can run at a time, because a second start replaces the running
 * watch.
 */
namespace SharedUtils
{
    using System;
    using System.Diagnostics;

    public class StopWatchMeasure : BaseUtils
    {
        public StopWatchMeasure()
        {
        }

        /// <summary>
        /// Stays null until the first IniciarLogMedicao, so calling FinalizarLogMedicao first
        /// throws NullReferenceException.
        /// </summary>
        private static Stopwatch stopWatch = null;

        /// <summary>
        /// Displays the properties of the stopwatch timer.
        /// </summary>
        public static void DisplayTimerProperties()
        {
            using (log4net.ThreadContext.Stacks["NDC"].Push("MEDICAO"))
            {
                // Display the timer properties.
                if (Stopwatch.IsHighResolution)
                    Log.Debug("Operations timed using the system's high-resolution performance counter.");
                else
                    Log.Debug("Operations timed using the DateTime class.");

                var frequency = Stopwatch.Frequency;
                Log.Debug(string.Format("  Timer frequency in ticks per second = {0}", frequency));

                // convert Ticks per second in nanoseconds 1 seconds = 1000000000 nanoseconds 
                var nanosecPerTick = (1000 * 1000 * 1000) / frequency;
                Log.Debug(string.Format("  Timer is accurate within {0} nanoseconds", nanosecPerTick));
            }
        }

        public static void IniciarLogMedicao(string nomeOperacao)
        {
            using (log4net.ThreadContext.Stacks["NDC"].Push("MEDICAO"))
            {
                Log.Debug("-- Start ========================================================================================================");
                Log.Debug(string.Format("{0}Iniciando operacao {1}", "MEDICAO ", nomeOperacao));
                // StartNew replaces any watch already running, so its earlier start time is lost.
                stopWatch = Stopwatch.StartNew(); 
            }
        }

        public static void FinalizarLogMedicao(string nomeOperacao)
        {
            using (log4net.ThreadContext.Stacks["NDC"].Push("MEDICAO "))
            {
                stopWatch.Stop();
                // Elapsed is logged in TimeSpan text form, for example 00:00:01.2345678.
                var time = stopWatch.Elapsed.ToString();
                Log.Debug(string.Format("{0}Finalizando operacao {1} total {2}", "MEDICAO ", nomeOperacao, time));
                Log.Debug("-- Start ========================================================================================================");
                // Reset clears the elapsed time, but the watch object is kept until the next start
                // replaces it.
                stopWatch.Reset(); 
            }
        }
    }
}
