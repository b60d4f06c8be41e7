// Stand-in for WAFramework's component model (WAFramework can't be had): a component holds the
// presets of one kind and raises the modify events its atoms report.
using System;
using System.Collections.ObjectModel;

namespace WAFramework.Component
{
    public abstract class Component
    {
        public delegate void PreModifyEventHandler(object sender, EventArgs e);

        public event PreModifyEventHandler PreModifyEvent;
        public event EventHandler PostModifyEvent;

        protected Component()
        {
            Presets = new ObservableCollection<Preset>();
        }

        public abstract Guid GUID { get; }

        public abstract Type GetPresetType();

        /// <summary>The presets offered by the component's selection atom.</summary>
        public ObservableCollection<Preset> Presets { get; private set; }

        public virtual void InitView()
        {
        }

        public virtual void GlobalInformationUpdated(object sender, EventArgs e)
        {
        }

        /// <summary>Raises the modify events when an atom of the view reports a user change.</summary>
        internal void Modify()
        {
            PreModifyEvent?.Invoke(this, EventArgs.Empty);
            PostModifyEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
