/*
 * Keeps a list of option sets with unique names and looks them up by Name with a case-sensitive
 * string comparison. Every set that enters through Add or the indexer is subscribed to, and every
 * set that leaves through the indexer, Remove or Clear is unsubscribed, so only held sets feed
 * ListChanged and PropertyChanged. Lookups by name go through IndexOf, which rejects a null name.
 * DeepClone round-trips the whole list through the BinaryFormatter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using prirenix.Common.Options;

namespace prirenix.Common.AutomationFramework
{
    /// <summary>
    /// The option sets of an automation processor, held by their Name. A change inside a held set
    /// is raised as ListChanged and as this list's own PropertyChanged.
    /// </summary>
    [Serializable]
    public class AutomationOptions : OptionSet, IAutomationOptions
    {
        private readonly List<OptionSet> _optionSets = new List<OptionSet>();

        /// <summary>
        /// Handlers of this event are left out of serialization, so a clone or loaded copy starts
        /// with none.
        /// </summary>
        [field: NonSerialized]
        public event ListChangedEventHandler ListChanged;

        /// <summary>
        /// Runs after deserialization to attach this list's handler to each held set again, so
        /// changes inside the restored sets still raise ListChanged and PropertyChanged.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedAutomationOptions(StreamingContext context)
        {
            foreach (var optionSet in _optionSets)
                optionSet.PropertyChanged += OptionSet_PropertyChanged;
        }

        public OptionSet this[string name]
        {
            get
            {
                OptionSet value;
                // A missing name throws rather than returning null; TryGetValue is the lookup that
                // does not throw.
                if (!TryGetValue(name, out value))
                    throw new KeyNotFoundException(string.Format("No option set is named: {0}", name));
                return value;
            }
            set
            {
                var index = IndexOf(name);
                // With no set of that name yet, the value is added as a new entry, keyed by its
                // own Name; otherwise it replaces the old set in place and keeps its index.
                if (index < 0)
                {
                    Add(value);
                    return;
                }

                // The replaced set is unsubscribed so its later changes no longer reach this list.
                Unsubscribe(_optionSets[index]);
                _optionSets[index] = value;
                Subscribe(value);
                OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
            }
        }

        public ICollection<string> Keys
        {
            // Builds a new list on each call, so changing it does not change the held sets.
            get { return _optionSets.Select(optionSet => optionSet.Name).ToList(); }
        }

        public int Count
        {
            get { return _optionSets.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool ContainsKey(string name)
        {
            return IndexOf(name) >= 0;
        }

        public bool TryGetValue(string name, out OptionSet value)
        {
            var index = IndexOf(name);
            value = index < 0 ? null : _optionSets[index];
            return index >= 0;
        }

        public void Add(OptionSet item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            // Names must be unique, so adding a second set named, say, DemoProcessor2 throws
            // ArgumentException and leaves the list unchanged.
            if (ContainsKey(item.Name))
                throw new ArgumentException(string.Format("An option set named {0} is already held.", item.Name), nameof(item));

            _optionSets.Add(item);
            Subscribe(item);
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, _optionSets.Count - 1));
        }

        public void Clear()
        {
            foreach (var optionSet in _optionSets)
                Unsubscribe(optionSet);
            _optionSets.Clear();
            // Reset carries index -1 because no single item is affected.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        public bool Contains(OptionSet item)
        {
            return _optionSets.Contains(item);
        }

        public void CopyTo(OptionSet[] array, int arrayIndex)
        {
            _optionSets.CopyTo(array, arrayIndex);
        }

        public bool Remove(OptionSet item)
        {
            // Finds the set by equality with the given instance, not by its name.
            var index = _optionSets.IndexOf(item);
            if (index < 0)
                return false;

            Unsubscribe(item);
            _optionSets.RemoveAt(index);
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
            return true;
        }

        public IEnumerator<OptionSet> GetEnumerator()
        {
            return _optionSets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Copies these options through the BinaryFormatter, as OptionSet.Save and Load do, so the
        /// copy shares no option set with the original.
        /// </summary>
        public IAutomationOptions DeepClone()
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, this);
                // Rewinds the stream so Deserialize reads from the start of what was just written.
                stream.Position = 0;
                return (IAutomationOptions) formatter.Deserialize(stream);
            }
        }

        private int IndexOf(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            return _optionSets.FindIndex(optionSet => optionSet.Name == name);
        }

        private void Subscribe(OptionSet optionSet)
        {
            optionSet.PropertyChanged += OptionSet_PropertyChanged;
        }

        private void Unsubscribe(OptionSet optionSet)
        {
            optionSet.PropertyChanged -= OptionSet_PropertyChanged;
        }

        private void OptionSet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var index = _optionSets.IndexOf(sender as OptionSet);
            // Looks up the changed property on the sending set; the descriptor is null when no
            // property has that name.
            var property = TypeDescriptor.GetProperties(sender)[e.PropertyName];
            // For example, when BoolOption changes in the set at index 2, ListChanged reports
            // ItemChanged at 2 with BoolOption's descriptor, and then this list raises
            // PropertyChanged for BoolOption.
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index, property));
            OnPropertyChanged(this, new PropertyChangedEventArgs(e.PropertyName));
        }

        private void OnListChanged(ListChangedEventArgs e)
        {
            ListChanged?.Invoke(this, e);
        }
    }
}
