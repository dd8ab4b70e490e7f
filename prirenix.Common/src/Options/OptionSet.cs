/*
 * Base class for named, versioned groups of settings that record whether they have changed and can
 * be saved to or loaded from a file with binary serialization. Any change a set reports about
 * itself sets ConfigChanged to true, through a handler that is attached in the constructor and
 * attached again after deserialization. It must be attached twice because the event field is not
 * serialized and deserialization does not run the constructor. Load restricts which types a file
 * may create by using a nested binder, and it returns null when reading the file fails with an
 * IOException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using prirenix.Common.Annotations;
using prirenix.Common.Utilities;
using NLog;

namespace prirenix.Common.Options
{


    [Serializable]
    public abstract class OptionSet : IOptionSet, INotifyPropertyChanged
    {
        #region Name

        private string _name;

        /// <summary>
        /// When no name has been set, the getter falls back to the runtime type name, for example
        /// DemoFileProcessorOptions. The setter rejects both null and empty strings with
        /// ArgumentNullException.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(_name))
                    _name = GetType().Name;
                return _name;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentNullException(nameof(value), "Name cannot be null or empty.");
                // The old name in this log line may be the type-name fallback.
                ClassLogger.Debug("Renaming OptionSet {0} to: {1}", Name, value);
                SetOptionsProperty(ref _name, value);
            }
        }

        #endregion //Name

        #region OptionsVersion

        /// <summary>
        /// Starts at 1, is saved with the set, and only subclasses can change it.
        /// </summary>
        private int _optionsVersion = 1;

        public int OptionsVersion
        {
            get { return _optionsVersion; }
            protected set { _optionsVersion = value; }
        }

        #endregion //OptionsVersion

        #region ConfigChanged

        /// <summary>
        /// Not saved, so a freshly loaded set starts with ConfigChanged false.
        /// </summary>
        [NonSerialized]
        private bool _configChanged;

        public virtual bool ConfigChanged
        {
            get { return _configChanged; }
            // This setter also raises PropertyChanged, but the handler skips this property name,
            // so assigning false stays false.
            set { SetOptionsProperty(ref _configChanged, value); }

        }

        #endregion //ConfigChanged

        protected OptionSet()
        {
            InitEvents();
        }

        [OnDeserializedAttribute]
        private void OnDeserializedMethod(StreamingContext context)
        {
            InitEvents();
        }

        /// <summary>
        /// File.Create overwrites any existing file. The whole object graph, subclass fields
        /// included, is written, except the event and ConfigChanged; ConfigChanged itself is left
        /// unchanged.
        /// </summary>
        public void Save(FileInfo saveFile)
        {
            if (saveFile == null)
                throw new ArgumentNullException(nameof(saveFile));
            if (saveFile.Directory == null)
                throw new ArgumentException("The file provided does not have a valid parent folder.", nameof(saveFile));
            using (var stream = File.Create(saveFile.FullName))
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, this);
            }
        }

        /// <summary>
        /// A missing file raises ArgumentException and an IOException gives null. A
        /// SerializationException from the binder or from bad data is not caught.
        /// </summary>
        public static OptionSet Load(FileInfo loadFile)
        {
            if (loadFile == null)
                throw new ArgumentNullException(nameof(loadFile));
            if (!File.Exists(loadFile.FullName))
                throw new ArgumentException("The file provided does not exist on disk.", nameof(loadFile));
            try
            {
                using (var stream = File.OpenRead(loadFile.FullName))
                {
                    var formatter = new BinaryFormatter { Binder = new OptionSetBinder() };
                    return (OptionSet) formatter.Deserialize(stream);
                }
            }
            catch (IOException)
            {
                return null;
            }
        }

        #region PropertyChanged

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The property name comes from CallerMemberName. Equal values are skipped, so setting
        /// BoolOption to true twice raises one event.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void SetOptionsProperty<T>(ref T field, T value, [CallerMemberName] string name = "")
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Forwards the given sender; the handler marks ConfigChanged only when the sender is this
        /// set, so events forwarded from other objects do not mark it.
        /// </summary>
        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e) => PropertyChanged?.Invoke(sender, e);

        #endregion //PropertyChanged
        private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

        private void InitEvents()
        {
            PropertyChanged += OptionSet_PropertyChanged;
        }

        private void OptionSet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ReferenceEquals(sender, this) && e.PropertyName != nameof(ConfigChanged))
                ConfigChanged = true;
        }

        /// <summary>
        /// Lets a loaded file make only the types that option sets are saved with: option sets,
        /// their lists and arrays, working directories, primitives, strings and enums.
        /// </summary>
        private sealed class OptionSetBinder : SerializationBinder
        {
            /// <summary>
            /// With throwOnError true, a type that cannot be resolved throws; a resolved type
            /// outside the allowed set throws SerializationException.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = Type.GetType(typeName + ", " + assemblyName, true);
                if (!IsOptionsType(type))
                    throw new SerializationException(string.Format("An options file cannot hold the type: {0}", type));
                return type;
            }

            /// <summary>
            /// Arrays and List&lt;&gt; are unwrapped to their element type recursively, so
            /// List&lt;int[]&gt; reduces to int[], then to int, and is allowed. Other generic
            /// collections, such as Dictionary, fall through to the final test and are rejected.
            /// </summary>
            private static bool IsOptionsType(Type type)
            {
                if (type.IsArray)
                    return IsOptionsType(type.GetElementType());
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    return IsOptionsType(type.GetGenericArguments()[0]);
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(OptionSet).IsAssignableFrom(type)
                       || type == typeof(WorkingDirectory) || type == typeof(DirectoryInfo);
            }
        }
    }
}
