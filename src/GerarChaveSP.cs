/*
 * Builds one fixed-layout text key from the properties set on the instance. Gerar reads every
 * property, so all the string properties except CPFCNPJTomador must be set first, or the padding
 * calls throw on null.
 */
namespace SharedUtils
{
    using System;

    public class GerarChaveSP
    {
        public string CodigoServico { get; set; }

        public string Gerar()
        {
            var chaveSP = new System.Text.StringBuilder();
            // Padding only widens a value. A value longer than its width is appended whole, which
            // makes the key longer.
            chaveSP.Append(this.InscricaoPrestador.PadLeft(8, '0'));
            chaveSP.Append(this.SerieRPS.PadRight(5, ' '));
            chaveSP.Append(this.NumeroRPS.PadLeft(12, '0'));
            chaveSP.Append(this.DataEmissao.ToString("yyyyMMdd"));
            chaveSP.Append(this.TributacaoRPS);
            chaveSP.Append(this.StatusRPS);
            chaveSP.Append(this.ISSRetido ? "T" : "F");
            // Amounts are written in cents, rounded to whole units and padded to 15 digits. For
            // example, 1234.56 becomes 123456 and then 000000000123456.
            chaveSP.Append((this.ValorServicos * 100).ToString("0").PadLeft(15, '0'));
            chaveSP.Append((this.ValorDeducoes * 100).ToString("0").PadLeft(15, '0'));
            chaveSP.Append(this.CodigoServico.PadLeft(5, '0'));
            // The last field is a kind digit followed by 14 digits. Null or blank gives 0 and
            // fourteen zeros, more than 11 characters gives 2, and anything else gives 1. For
            // example, 12345678901 gives 1 and then 00012345678901.
            if (this.CPFCNPJTomador == null)
            {
                chaveSP.Append("0");
                chaveSP.Append("0".PadLeft(14, '0'));
            }
            else
            {
                if (string.IsNullOrWhiteSpace(this.CPFCNPJTomador))
                {
                    // A blank value is also written back to the property as empty, so the call
                    // changes the instance.
                    this.CPFCNPJTomador = string.Empty;
                    chaveSP.Append("0");
                }
                else if (this.CPFCNPJTomador.Length > 11)
                    chaveSP.Append("2");
                else
                    chaveSP.Append("1");
                chaveSP.Append(this.CPFCNPJTomador.PadLeft(14, '0'));
            }

            return chaveSP.ToString();
        }

        public string InscricaoPrestador { get; set; }

        public string SerieRPS { get; set; }

        public string NumeroRPS { get; set; }

        public DateTime DataEmissao { get; set; }

        public string TributacaoRPS { get; set; }

        public string StatusRPS { get; set; }

        public bool ISSRetido { get; set; }

        public decimal ValorServicos { get; set; }

        public decimal ValorDeducoes { get; set; }

        public string CPFCNPJTomador { get; set; }
    }
}
