namespace SharedUtils
{
    /// <summary>
    /// Nomes dos atributos de cada Municipio em MunicipioSettings.xml, lidos com value.ToString().
    /// </summary>
    public enum MunicipioKeyValues
    {
        codIbgeKey,
        modelo,
        classe,
        municipio,
        urlProd,
        urlHomolog,
        tag,
        expect100
    }
}
