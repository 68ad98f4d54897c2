/*
 * Represents a card in a selectable list: plain data properties plus a Selecionado flag that
 * raises PropertyChanged only when its value actually changes. Clone returns a shallow copy with
 * no subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class CartaoDTO : INotifyPropertyChanged
    {
        private bool _selecionado;

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Id { get; set; }
        public int CartaoId { get; set; }
        public int CalId { get; set; }
        public string NumeroSerieCartao { get; set; }
        public string UsuarioId { get; set; }
        public string Nome { get; set; }
        public string Status { get; set; }
        public ICollection<AreaDTO> Areas { get; set; }
        public AreaDTO AreaPermiteRecarga { get; set; }
        public ParametrosRecEstudantilDTO Periodo { get; set; }
        public bool verificarRecadastramento { get; set; }

        public bool Selecionado
        {
            get => _selecionado;
            set
            {
                // This equality check suppresses redundant notifications, so assigning the same
                // value twice fires nothing.
                if (_selecionado == value) return;
                _selecionado = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selecionado)));
            }
        }

        public CartaoDTO Clone()
        {
            var clone = (CartaoDTO)MemberwiseClone();
            // MemberwiseClone also copies the event's delegate; clearing it stops the original's
            // listeners from hearing the clone's changes. Reference members such as Areas and
            // Periodo stay shared with the original.
            clone.PropertyChanged = null;
            return clone;
        }
    }
}
