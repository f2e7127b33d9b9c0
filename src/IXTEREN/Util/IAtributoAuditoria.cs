namespace IXTEREN.Util
{
    /// <summary>
    /// Rotina que a página informa para a auditoria
    /// </summary>
    public interface IAtributoAuditoria
    {
        string NomeTecnicoRotina { get; }
        string DescricaoRotina { get; }
    }
}
