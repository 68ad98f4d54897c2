namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// App variant. App.LoadAppVersion picks it from the build string's second-to-last
    /// segment: 1 = Barcas, 2 = RecadastramentoEstudantil, anything else = Onibus.
    /// </summary>
    public class AppClientEnum
    {
        public static readonly AppClientEnum Onibus = new AppClientEnum(0);
        public static readonly AppClientEnum Barcas = new AppClientEnum(1);
        public static readonly AppClientEnum RecadastramentoEstudantil = new AppClientEnum(2);

        private AppClientEnum(int codigo)
        {
            Codigo = codigo;
        }

        public int Codigo { get; }
    }
}
