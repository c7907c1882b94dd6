// Stand-in for Ellavan.Common.Services.Configuration.ModuleSettings: a module settings file of `Name=Value` lines.
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Ellavan.Common.Services.Configuration.ModuleSettings
{
    public sealed class CommonModuleSettings
    {
        public int ScopeRunningTimeout { get; set; }
        public int ContainerThreadPoolMinThreads { get; set; } = 8;
        public int ContainerThreadPoolMaxThreads { get; set; } = 32;

        public override string ToString() =>
            $"ScopeRunningTimeout={ScopeRunningTimeout}, ContainerThreadPoolMinThreads={ContainerThreadPoolMinThreads}, ContainerThreadPoolMaxThreads={ContainerThreadPoolMaxThreads}";
    }

    public static class ModuleSettingsReader
    {
        public static void CreateIfNotExists(string path, string content)
        {
            if (File.Exists(path)) return;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, content ?? string.Empty);
        }

        // A new T with each public writable property (or field) named on a line set to the line's value; '#' lines are comments.
        public static T ReadModuleConfig<T>(string path) where T : new()
        {
            var result = new T();
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.Length == 0 || line.StartsWith("#") || eq <= 0) continue;
                string name = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim();
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
                PropertyInfo property = typeof(T).GetProperty(name, flags);
                FieldInfo field = property == null ? typeof(T).GetField(name, flags) : null;
                Type type = property?.PropertyType ?? field?.FieldType;
                if (type == null || (property != null && !property.CanWrite)) continue;
                object converted = TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.InvariantCulture, value);
                if (property != null) property.SetValue(result, converted);
                else field.SetValue(result, converted);
            }
            return result;
        }
    }
}
