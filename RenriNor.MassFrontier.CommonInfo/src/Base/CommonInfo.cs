/*
 * Aggregates an ordered set of CommonInfoGroup objects and fans each query and operation out to
 * them: modification flags, emptiness, clearing, copying and merging all iterate Groups. Derived
 * classes supply Groups and create Version through CreateVersion, which this constructor calls, so
 * the override runs before the derived constructor body. Derived classes must also call
 * RegisterEventHandlers once the groups exist. Group WasModified changes are then forwarded
 * through WasModifiedPropertyChanged, and a counted lock can hold them back and replay one
 * notification later.
 */
namespace RenriNor.MassFrontier.CommonInfo.Base
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;

    using RenriNor.Helper;
    using RenriNor.Interfaces;

    public abstract class CommonInfo<TCommonInfo> : IStreamable, ILockableNotifyPropertyChanged
        where TCommonInfo : CommonInfo<TCommonInfo> 
    {
        public abstract IReadOnlyList<CommonInfoGroup> Groups { get; }

        protected CommonInfo()
        {
            this.CreateVersion();
        }

        protected abstract void CreateVersion();

        public abstract void SaveToStream(BinaryWriter writer);

        public abstract void LoadFromStream(BinaryReader reader);

        public CaptionedStreamableVersion Version { get; protected set; }

        /// <summary>
        /// True as soon as any group reports a change; with no groups it is false.
        /// </summary>
        public bool WasModified
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ImpureMethodCallOnReadonlyValueField")]
            get { return this.Groups.Any(v2 => v2.WasModified); }
        }

        public bool IsWasModifiedLocked
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ImpureMethodCallOnReadonlyValueField")]
            get { return this.Groups.Any(v2 => v2.IsWasModifiedLocked); }
            // Setting pushes the same lock state into every group, while reading is true if at
            // least one group is locked, so a mix of states reads as locked.
            set 
            {
                foreach (var g in this.Groups)
                {
                    g.IsWasModifiedLocked = value;
                }
            }
        }

        /// <summary>
        /// Enumerable.All returns true for an empty group list, so an info without groups counts as
        /// empty.
        /// </summary>
        public virtual bool IsEmpty
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ImpureMethodCallOnReadonlyValueField")]
            get { return this.Groups.All(g => g.IsEmpty); }
        }

        public void ClearWasModified()
        {
            foreach (var g in this.Groups)
            {
                g.ClearWasModified();
            }
        }

        public event PropertyChangedEventHandler WasModifiedPropertyChanged;

        /// <summary>
        /// Each call subscribes again, so call it exactly once, after Groups is populated.
        /// </summary>
        protected void RegisterEventHandlers()
        {
            foreach (var g in this.Groups)
            {
                g.PropertyChanged += this.WasModifiedChanged;
            }
        }

        private void WasModifiedChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only WasModified changes, compared case-insensitively, pass through, and nothing is
            // recorded while no handler is attached.
            if(this.WasModifiedPropertyChanged == null || string.Compare(propertyChangedEventArgs.PropertyName, "WasModified", StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return;
            }

            // While locked, the change is only remembered; UnlockRaisePropertyChanged replays it
            // once at level zero, with this object as sender instead of the group.
            if(this.LockedRaisePropertyChanged)
            {
                this._wasModifiedPropertyChanged = true;
                return;
            }

            this.WasModifiedPropertyChanged(sender, propertyChangedEventArgs);
        }

        /// <summary>
        /// Groups are paired by position, so the source must expose at least as many groups as this
        /// instance, in the same order; extra source groups are ignored.
        /// </summary>
        public virtual void MergeInfo(TCommonInfo info)
        {
            var groups = this.Groups.ToArray();
            var sourceGroups = info.Groups.ToArray();

            for(int i = 0; i < groups.Count(); i++)
            {
                groups[i].MergeInfo(sourceGroups[i]);
            }
        }

        public virtual void Copy(TCommonInfo source)
        {
            var groups = this.Groups.ToArray();
            var srcGroups = source.Groups.ToArray();

            for (int i = 0; i < groups.Count(); i++)
            {
                groups[i].Copy(srcGroups[i]);
            }
        }

        public virtual void Clear()
        {
            foreach(var g in this.Groups)
            {
                g.Clear();
            }
        }

        /// <summary>
        /// Only the current Version can be written; any other requested version raises
        /// ArgumentException before anything reaches the writer.
        /// </summary>
        public virtual void SaveToStream(BinaryWriter writer, StreamableVersion requiredVersion)
        {
            if (this.Version.Equals(requiredVersion))
            {
                this.SaveToStream(writer);
            }
            else
            {
                throw new ArgumentException(string.Format("Streaming to version {0} is not supported.", requiredVersion));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // ReSharper disable once InconsistentNaming
        public bool LockedRaisePropertyChanged
        {
            get { return _propertyChangedLockLevel > 0; }
        }

        public int LockRaisePropertyChangedLevel
        {
            get { return _propertyChangedLockLevel; }
        }

        public int LockRaisePropertyChanged()
        {
            return ++_propertyChangedLockLevel;
        }


        /// <summary>
        /// Example: two Lock calls give level 2; a group change while locked sets the pending flag;
        /// the first Unlock returns 1 silently, and the second returns 0 and raises one WasModified
        /// notification. Calling it at level 0 throws.
        /// </summary>
        public int UnlockRaisePropertyChanged(bool ignoreRaise = false)
        {
            if (_propertyChangedLockLevel == 0)
            {
                throw new System.InvalidProgramException(@"Unpaired call of LockRaisePropertyChanged ... UnlockRaisePropertyChanged.");
            }
            --this._propertyChangedLockLevel;
            if (_propertyChangedLockLevel == 0 && _wasModifiedPropertyChanged)
            {
                _wasModifiedPropertyChanged = false;

                // ReSharper disable once ExplicitCallerInfoArgument
                this.WasModifiedChanged(this, new PropertyChangedEventArgs("WasModified"));
            }
            return _propertyChangedLockLevel;
        }

        private int _propertyChangedLockLevel;
        /// <summary>
        /// Set when a forwarded change arrives during a lock and cleared before the replay, so
        /// later locks start with nothing pending.
        /// </summary>
        private bool _wasModifiedPropertyChanged;
    }
}
