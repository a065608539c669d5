/*
 * Abstract base for streamable reference values that raise property change events but, unlike
 * CommonInfoGroup, keep no modification flag. The constructor has the derived class create its
 * Version, and the protected helpers reuse CommonInfoGroup's nullable encoding so both hierarchies
 * share one stream format.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using RenriNor.Helper;
using RenriNor.Interfaces;

namespace RenriNor.MassFrontier.CommonInfo.Base
{
    public abstract class InfoReferenceValueBase : IStreamable, INotifyPropertyChanged
    {
        protected abstract void CreateVersion();

        public abstract void SaveToStream(BinaryWriter writer);

        public abstract void SaveToStream(BinaryWriter writer, StreamableVersion requiredVersion);

        public abstract void LoadFromStream(BinaryReader reader);
        #region Constructor

        /// <summary>
        /// This is the same virtual call from the constructor as in CommonInfoGroup: the override
        /// runs before the derived constructor body.
        /// </summary>
        protected InfoReferenceValueBase() { CreateVersion(); }

        #endregion

        #region Common Properties

        [XmlIgnore]
        public CaptionedStreamableVersion Version { get; protected set; }

        #endregion

        #region Support

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName) {
          var handler = PropertyChanged;
          if (handler != null) {
            handler(this, new PropertyChangedEventArgs(propertyName));
          }
        }
        #endregion

        protected void WriteNullable(string value, BinaryWriter writer) {
            CommonInfoGroup.WriteNullable(value, writer);
        }

        protected static void WriteNullable(int? value, BinaryWriter writer) {
            CommonInfoGroup.WriteNullable(value, writer);
        }

        /// <summary>
        /// Reads inline the same flag-byte-then-Int32 layout that
        /// CommonInfoGroup.WriteNullable(int?) produces; a zero flag yields null and consumes no
        /// value bytes.
        /// </summary>
        protected static int? ReadIntNullable(BinaryReader reader) {
            if (reader.ReadByte() == 0) {
                return null;
            }
            return reader.ReadInt32();
        }

        protected static string ReadStringNullable(BinaryReader reader) {
            return CommonInfoGroup.ReadStringNullable(reader);
        }
    }
}
