namespace Melnoza.BrinoTra.Data.DB.Productivity.Model
{
    /// <summary>
    /// An item of the sample list that SelecionarCartaoBloqueio.ViewModel generates: its name.
    /// </summary>
    public class DataItem
    {
        public DataItem(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
