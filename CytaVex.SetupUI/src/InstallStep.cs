/*
 * Represents one row of the installer's progress list: a fixed id and label plus an observable
 * state.
 */
namespace CytaVex.SetupUI
{
    public sealed class InstallStep : ObservableObject
    {
        public InstallStep(string id, string label)
        {
            Id = id;
            Label = label;
        }

        public string Id { get; }

        public string Label { get; }

        StepState _state;

        public StepState State
        {
            get => _state;
            set
            {
                // When Set reports a change, the three derived flags are raised too, so bindings
                // on IsRunning, IsDone and IsFailed refresh.
                if (!Set(ref _state, value)) return;
                Raise(nameof(IsRunning));
                Raise(nameof(IsDone));
                Raise(nameof(IsFailed));
            }
        }

        public bool IsRunning => State == StepState.Running;
        public bool IsDone => State == StepState.Done;
        public bool IsFailed => State == StepState.Failed;
    }
}
