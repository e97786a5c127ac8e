// Stand-in for the maker's plug-in SDK (Plugin.Sdk): only the members this plug-in calls.
using System;
using System.IO;
using System.Reactive.Subjects;
using Newtonsoft.Json;

namespace Plugin.Sdk.Attributes
{
    /// <summary>Marks a class that the plug-in creates at its start.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PrecreationAttribute : Attribute
    {
    }
}

namespace Plugin.Sdk.Interfaces
{
    public interface IEventsHandler : IDisposable
    {
    }
}

namespace Plugin.Sdk.Extensions
{
    public static class StringExtensions
    {
        /// <summary>Contains, ignoring case.</summary>
        public static bool ToContains(this string source, string value) =>
            source?.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}

namespace Plugin.Sdk.Services
{
    /// <summary>A configuration kept as JSON in a file: defaults from new T() while there is no file.</summary>
    public class ConfigurationService<T> where T : new()
    {
        private readonly string _path;
        private readonly Subject<T> _changed = new Subject<T>();
        private T _configuration;

        public ConfigurationService(string path)
        {
            _path = path;
            _configuration = File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : new T();
        }

        public IObservable<T> Changed => _changed;

        public T Get() => _configuration;

        public void Save(T configuration)
        {
            File.WriteAllText(_path, JsonConvert.SerializeObject(configuration, Formatting.Indented));
            _configuration = configuration;
            _changed.OnNext(configuration);
        }
    }
}
