/*
 * Reactive model with a name, an integer block and a size string; each property change raises
 * notifications.
 */
using ReactiveUI.Fody.Helpers;
using ReactiveUI;

namespace CytaVex.Apps.Module.Clients.Models
{
    public class ClientLocaux : ReactiveObject
    {
        [Reactive]
        public string? Name {get;set;}

        [Reactive]
        public int Block {get;set;}
        
        [Reactive]
        public string? Size {get;set;}
    }
}
