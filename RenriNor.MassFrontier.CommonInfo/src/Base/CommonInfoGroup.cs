/*
 * Abstract base for groups of info values that track whether they were modified and save and load
 * themselves as binary. The constructor has the derived class create its Version and subscribes
 * the object to its own PropertyChanged, so any property change a derived class raises through
 * OnPropertyChanged sets WasModified unless IsWasModifiedLocked is on. Derived classes hook their
 * collections to the two collection handlers for the same effect. They use the static nullable
 * helpers to write and read optional fields in SaveToStream and LoadFromStream.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using RenriNor.Helper;
using RenriNor.Interfaces;

namespace RenriNor.MassFrontier.CommonInfo.Base
{
    public abstract class CommonInfoGroup : INotifyPropertyChanged
    {
        #region Public Properties

	    private bool _wasModified;

	    [XmlIgnore] public bool WasModified
	    {
		    get { return _wasModified; }
		    // Raises the event only when the value actually flips, so repeated marking by the
		    // handlers below fires a single notification.
		    protected set
		    {
			    if (_wasModified != value)
			    {
				    _wasModified = value;
					OnPropertyChanged("WasModified");
			    }
		    }
	    }

		[XmlIgnore]
		public abstract bool IsEmpty
		{
			get;
		}

        [XmlIgnore]
        public CaptionedStreamableVersion Version { get; protected set; }

        /// <summary>
        /// While true, none of the three handlers below set WasModified; property change events are
        /// still raised.
        /// </summary>
        [XmlIgnore]
        public bool IsWasModifiedLocked { get; set; }

        #endregion

        #region Methods

		public abstract void Copy(CommonInfoGroup source);
        public abstract void Clear();
        public abstract void MergeInfo(CommonInfoGroup info);

	    #endregion

        #region Save & Load

        public abstract void SaveToStream(BinaryWriter writer);
        public abstract void SaveToStream(BinaryWriter writer, StreamableVersion requiredVersion);
        public abstract void LoadFromStream(BinaryReader reader);

        #endregion

        protected abstract void CreateVersion();

        #region Constructor

        /// <summary>
        /// CreateVersion is a virtual call made from the base constructor, so the override runs
        /// before the derived constructor body and can rely only on field initializers.
        /// </summary>
        protected CommonInfoGroup() {
            CreateVersion();
			// Self-subscription: every property event this object raises feeds back into
			// ValuePropertyChanged.
			PropertyChanged += ValuePropertyChanged;
        }

        public void ClearWasModified() {
            WasModified = false;
        }

        #endregion

		#region PropertyChanged Event Support

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName) {
            var handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void ValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!IsWasModifiedLocked)
            {
                // Skipping the flag's own event keeps ClearWasModified working: setting false
                // raises "WasModified", and without this check the handler would set the flag
                // straight back to true.
                if (e.PropertyName != "WasModified")
                {
                    WasModified = true;
                }
            }
        }

        /// <summary>
        /// These signatures match item-change and collection-change events, so derived classes can
        /// subscribe their collections; any item or count change marks the group as modified unless
        /// locked.
        /// </summary>
        protected void CollectionPropertyItemsValueChanged(object sender, CollectionItemPropertyChangedEventArgs args)
        {
            if (!IsWasModifiedLocked)
            {
                WasModified = true;
            }
        }

        protected void CollectionPropertyCountChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            if (!IsWasModifiedLocked)
            {
                WasModified = true;
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Requires the exact runtime type: a subclass of T fails the GetType comparison and throws
        /// InvalidCastException, and null throws NullReferenceException.
        /// </summary>
        protected T CheckArgumentTypeAndCast<T>(object source) {
            if (source == null) {
                throw new NullReferenceException();
            }
            if (source.GetType() != typeof (T)) {
                throw new InvalidCastException(string.Format("Invalid type of argument. Required type of argument is {0}, actual type is {1}", typeof (T).Name, source.GetType().Name));
            }
            return (T) source;
        }
        #endregion

        #region Support methods

        /// <summary>
        /// Each nullable is written as a flag byte, 255 when present and 0 when absent, followed by
        /// the value only when present; for example, a null int takes 1 byte and 5 takes 1 + 4
        /// bytes.
        /// </summary>
        internal static void WriteNullable(bool? value, BinaryWriter writer) {
            writer.Write((byte)(value.HasValue ? byte.MaxValue : 0));
            if (value.HasValue) {
                writer.Write(value.Value);
            }
        }

        internal static void WriteNullable(long? value, BinaryWriter writer) {
            writer.Write((byte)(value.HasValue ? byte.MaxValue : 0));
            if (value.HasValue) {
                writer.Write(value.Value);
            }
        }

        internal static void WriteNullable(int? value, BinaryWriter writer) {
            writer.Write((byte)(value.HasValue ? byte.MaxValue : 0));
            if (value.HasValue) {
                writer.Write(value.Value);
            }
        }

        internal static void WriteNullable(double? value, BinaryWriter writer) {
            writer.Write((byte)(value.HasValue ? byte.MaxValue : 0));
            if (value.HasValue) {
                writer.Write(value.Value);
            }
        }

        internal static void WriteNullable(DateTime? value, BinaryWriter writer) {
            writer.Write((byte)(value.HasValue ? byte.MaxValue : 0));
            if (value.HasValue) {
                // Only Ticks are stored, so DateTimeKind is lost and ReadDateTimeNullable returns
                // a value of Unspecified kind.
                writer.Write(value.Value.Ticks);
            }
        }

        internal static void WriteNullable(string value, BinaryWriter writer)
        {
            writer.Write((byte)(value != null ? byte.MaxValue : 0));
            if (value != null)
            {
                Helpers.StringToStream16(value, writer);
            }
        }

        /// <summary>
        /// Readers treat any nonzero flag as present. They must be called in the same order and
        /// with the same types the writer used, since the stream carries no type tags.
        /// </summary>
        internal static long? ReadLongNullable(BinaryReader reader) {
            if (reader.ReadByte() == 0) {
                return null;
            }
            return reader.ReadInt64();
        }

        internal static bool? ReadBoolNullable(BinaryReader reader) {
            if (reader.ReadByte() == 0) {
                return null;
            }
            return reader.ReadBoolean();
        }

        internal static int? ReadIntNullable(BinaryReader reader) {
            if (reader.ReadByte() == 0) {
                return null;
            }
            return reader.ReadInt32();
        }

        internal static double? ReadDoubleNullable(BinaryReader reader) {
            if (reader.ReadByte() == 0) {
                return null;
            }
            return reader.ReadDouble();
        }

        internal static DateTime? ReadDateTimeNullable(BinaryReader reader) {
            if (reader.ReadByte() == 0) {
                return null;
            }
            return new DateTime(reader.ReadInt64());
        }

        internal static string ReadStringNullable(BinaryReader reader)
        {
            return reader.ReadByte() != 0 ? Helpers.StringFromStream16(reader, 0) : null;
        }

        #endregion
    }
}
