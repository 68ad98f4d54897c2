/*
 * Line with its fares, a chosen fare and a user id. It also has a favourite flag that raises
 * change notifications, so bound views refresh.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class LinhaTarifaDTO : INotifyPropertyChanged
    {
        private bool _favorito;

        public event PropertyChangedEventHandler PropertyChanged;

        public LinhaDTO line { get; set; }
        public List<TarifaDTO> rates { get; set; }

        public TarifaDTO Tarifa { get; set; }
        public string UsuarioId { get; set; }

        public bool Favorito
        {
            get => _favorito;
            set
            {
                // Skips the event when the value is unchanged, so setting true twice notifies only
                // once.
                if (_favorito == value) return;
                _favorito = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Favorito)));
            }
        }

        // Pickers without ItemDisplayBinding show ToString().
        public override string ToString()
        {
            // Returns empty text when line or its description is null.
            return line?.description ?? string.Empty;
        }
    }
}
