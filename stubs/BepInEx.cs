// Stand-in for the BepInEx mod loader: the plugin attributes, BaseUnityPlugin and its settings, kept in
// memory. Only the members that the plugin and the example call.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public BepInDependency(string guid, string version) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public Configuration.ConfigFile Config { get; } = new Configuration.ConfigFile();
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        readonly Dictionary<(string, string), object> _entries = new Dictionary<(string, string), object>();

        /// <summary>The entry bound under that section and key.</summary>
        public object this[string section, string key] { get { return _entries[(section, key)]; } }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            if (!_entries.TryGetValue((section, key), out object e))
                _entries[(section, key)] = e = new ConfigEntry<T>(defaultValue, description);
            return (ConfigEntry<T>)e;
        }
    }

    public sealed class ConfigDescription
    {
        /// <summary>
        /// The description text is dropped in this stub; BepInEx keeps it in the Description
        /// property.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { AcceptableValues = acceptableValues; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        readonly T _min, _max;

        public AcceptableValueRange(T minValue, T maxValue) { _min = minValue; _max = maxValue; }

        public override object Clamp(object value)
        {
            return _min.CompareTo(value) > 0 ? _min : _max.CompareTo(value) < 0 ? _max : value;
        }
    }

    public sealed class ConfigEntry<T>
    {
        T _value;

        readonly ConfigDescription _description;

        internal ConfigEntry(T defaultValue, ConfigDescription description)
        {
            _description = description;
            Value = defaultValue;
        }

        /// <summary>A value that is set is kept within the acceptable values.</summary>
        public T Value
        {
            get { return _value; }
            // This stub has no SettingChanged event; BepInEx raises it after a set that changes
            // the value.
            set { _value = _description.AcceptableValues != null ? (T)_description.AcceptableValues.Clamp(value) : value; }
        }
    }
}
