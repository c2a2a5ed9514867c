/*
 * Bindable premises entry with a name, an integer block and a text size; each setter raises change
 * notification only when the value differs.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace cytaVex.apps.Module.Clients.Models
{
    public class ClientLocaux : ReactiveObject
    {
        private string _name;
        private int _block;
        /// <summary>
        /// Size is kept as free text, so no unit or range is enforced.
        /// </summary>
        private string _size;

        [Reactive]
        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        [Reactive]
        public int Block
        {
            get => _block;
            set => this.RaiseAndSetIfChanged(ref _block, value);
        }

        [Reactive]
        public string Size
        {
            get => _size;
            set => this.RaiseAndSetIfChanged(ref _size, value);
        }

        public ClientLocaux()
        {
        }
    }
}
