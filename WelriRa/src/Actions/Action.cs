/*
 * Base of every undoable edit: subclasses supply Do, Undo and a Tag, while the base holds an
 * Opacity that raises PropertyChanged (ActionStack sets 0.25 on undo and 1.0 on redo) and flags
 * that control merging.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace WelriRa.Actions {
    public abstract class Action : INotifyPropertyChanged {
        protected double opacity = 1.0;

        public abstract void Do();
        public abstract void Undo();

        // The name that appears in the undo or redo menu options
        [Obfuscation(Exclude = true)]
        public abstract string Tag { get; }

        /// <summary>
        /// Set by BlockAggregation; once true, ActionStack never merges with this action in either
        /// direction.
        /// </summary>
        protected bool blockAggregation = false;

        #region Property Changed
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        /// <summary>
        /// The base throws, so any subclass returning true from SupportsAggregation must override
        /// this; ActionStack calls it on the older action only after the types match.
        /// </summary>
        public virtual bool AggregateWith(Action action) { throw new NotSupportedException(); }
        public void BlockAggregation() { this.blockAggregation = true; }

        [Obfuscation(Exclude = true)]
        public double Opacity
        {
            get { return this.opacity; }
            set { this.opacity = value; OnPropertyChanged("Opacity"); }
        }

        public virtual bool SupportsAggregation { get { return false; } }
        public bool AggregationBlocked { get { return this.blockAggregation; } }
    }
}
