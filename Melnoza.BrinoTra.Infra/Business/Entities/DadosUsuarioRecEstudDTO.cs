/*
 * Holds a student's registration data for a page. Only bairro and logradouro raise
 * PropertyChanged, so only those two refresh a bound view when they are set; every other property
 * is plain and does not notify.
 */
using System.ComponentModel;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class DadosUsuarioRecEstudDTO : INotifyPropertyChanged
    {
        private string _bairro;
        private string _logradouro;

        public event PropertyChangedEventHandler PropertyChanged;

        public int id { get; set; }
        public string nome { get; set; }
        // The CEP look-up fills these two while the page shows them.
        public string bairro
        {
            get => _bairro;
            // Unlike CartaoDTO.Selecionado, this setter notifies on every assignment, even when
            // the value is unchanged.
            set { _bairro = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(bairro))); }
        }
        public string cep { get; set; }
        public string complemento { get; set; }
        public string logradouro
        {
            get => _logradouro;
            set { _logradouro = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(logradouro))); }
        }
        public string numero { get; set; }
        /// <summary>
        /// cidade and estado are integer ids, whereas numero and cep stay strings.
        /// </summary>
        public int cidade { get; set; }
        public int estado { get; set; }
        public string telefone { get; set; }
        public string nomeMae { get; set; }
        public string birthDate { get; set; }
        public string grau { get; set; }
        public string serie { get; set; }
    }
}
