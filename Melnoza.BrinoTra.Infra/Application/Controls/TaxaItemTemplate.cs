namespace Melnoza.BrinoTra.Infra.Application.Controls
{
    /// <summary>
    /// The fee item template under the name the second-copy page uses.
    /// </summary>
    public class TaxaItemTemplate : TaxaTemplate
    {
    }
}
