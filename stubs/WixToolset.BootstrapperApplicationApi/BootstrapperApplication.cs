// Stand-in for WixToolset.BootstrapperApplicationApi (WiX Burn, not served): the base class of a
// managed bootstrapper application, with the engine callbacks the setup UI handles.
namespace WixToolset.BootstrapperApplicationApi
{
    public abstract class BootstrapperApplication
    {
        /// <summary>The engine, set before Run is called.</summary>
        protected IEngine Engine { get; private set; }

        /// <summary>The command line the bundle was started with.</summary>
        public IBootstrapperCommand Command { get; private set; }

        internal void Attach(IEngine engine, IBootstrapperCommand command)
        {
            Engine = engine;
            Command = command;
        }

        /// <summary>Shows the user interface and returns when it closes.</summary>
        protected internal abstract void Run();

        protected internal virtual void OnDetectRelatedBundle(string bundleId, RelationType relationType, string version) { }

        protected internal virtual void OnDetectPackageComplete(string packageId, bool present) { }

        protected internal virtual void OnDetectComplete(int status) { }

        protected internal virtual void OnPlanComplete(int status) { }

        protected internal virtual void OnApplyBegin() { }

        protected internal virtual void OnExecutePackageBegin(string packageId) { }

        protected internal virtual void OnExecutePackageComplete(string packageId, int status) { }

        protected internal virtual void OnProgress(int overallPercentage) { }

        protected internal virtual void OnError(string message) { }

        protected internal virtual void OnApplyComplete(int status) { }

        protected internal virtual void OnElevateComplete(int status) { }
    }
}
