/*
 * Describes one entry of the list ConsultarListaDocumentos returns and tracks whether a file has
 * been attached to it. Only Anexado and Imagem raise PropertyChanged; the other properties change
 * silently.
 */
using System.ComponentModel;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class RecDocumentoDTO : INotifyPropertyChanged
    {
        private bool _anexado;
        private byte[] _imagem;

        public event PropertyChangedEventHandler PropertyChanged;

        public int tdpId { get; set; }
        public bool required { get; set; }
        public string nameDocument { get; set; }
        public string descriptionName { get; set; }

        public string NomeArquivo { get; set; }

        public bool Anexado
        {
            get => _anexado;
            set
            {
                // Equal values return early, so a no-op assignment raises no event.
                if (_anexado == value) return;
                _anexado = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Anexado)));
            }
        }

        public byte[] Imagem
        {
            get => _imagem;
            set
            {
                // byte[] equality compares references: assigning a new array with identical bytes
                // still notifies, and editing the current array in place does not.
                if (_imagem == value) return;
                _imagem = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Imagem)));
            }
        }
    }
}
