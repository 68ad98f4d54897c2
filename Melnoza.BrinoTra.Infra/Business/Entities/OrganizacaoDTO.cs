/*
 * Organization with an id, a name and an address, plus a selection flag that notifies bound views
 * when it changes. The address keeps street, number, complement, district, city and state as text.
 */
using System.ComponentModel;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class OrganizacaoDTO : INotifyPropertyChanged
    {
        private bool _selecionado;

        public event PropertyChangedEventHandler PropertyChanged;

        public int id { get; set; }
        public string name { get; set; }
        public EnderecoOrganizacaoDTO endereco { get; set; }

        public bool Selecionado
        {
            get => _selecionado;
            set
            {
                // Returns early when the value is unchanged, so PropertyChanged fires only on a
                // real change.
                if (_selecionado == value) return;
                _selecionado = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selecionado)));
            }
        }
    }

    public class EnderecoOrganizacaoDTO
    {
        public string logradouro { get; set; }
        public string numero { get; set; }
        public string complemento { get; set; }
        public bool possuiComplemento { get; set; }
        public string bairro { get; set; }
        public string cidade { get; set; }
        public string uf { get; set; }
    }
}
