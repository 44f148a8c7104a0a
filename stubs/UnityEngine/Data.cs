// Stand-in for the Unity engine's PlayerPrefs (the phone's storage, in a JSON file when Host.PrefsFile is set) and JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine;

public static class PlayerPrefs
{
    private sealed class Store
    {
        public Dictionary<string, int> ints = new();
        public Dictionary<string, string> strings = new();
    }

    private static Store s_Store = new();

    internal static void Load(string file) => s_Store = File.Exists(file) ? JsonUtility.FromJson<Store>(File.ReadAllText(file)) ?? new() : new();

    public static int GetInt(string key, int defaultValue = 0) => s_Store.ints.GetValueOrDefault(key, defaultValue);
    public static string GetString(string key, string defaultValue = "") => s_Store.strings.GetValueOrDefault(key, defaultValue);
    /// <summary>
    /// Each set writes the file at once in this stub; Unity keeps changes in memory until Save is
    /// called or the app quits.
    /// </summary>
    public static void SetInt(string key, int value) => Set(key, () => s_Store.ints[key] = value);
    public static void SetString(string key, string value) => Set(key, () => s_Store.strings[key] = value);
    public static bool HasKey(string key) => s_Store.ints.ContainsKey(key) || s_Store.strings.ContainsKey(key);

    // A key holds one kind of value.
    private static void Set(string key, Action set)
    {
        s_Store.ints.Remove(key);
        s_Store.strings.Remove(key);
        set();
        Save();
    }

    public static void DeleteAll()
    {
        s_Store = new();
        Save();
    }

    public static void Save()
    {
        if (Host.PrefsFile != null)
        {
            File.WriteAllText(Host.PrefsFile, JsonUtility.ToJson(s_Store, true));
        }
    }
}

// Public fields, names as written; numbers may come as strings, and a null number reads as 0.
public static class JsonUtility
{
    private static readonly JsonSerializerOptions s_Options = Options(false);
    private static readonly JsonSerializerOptions s_Pretty = Options(true);

    private static JsonSerializerOptions Options(bool indented) => new()
    {
        IncludeFields = true,
        WriteIndented = indented,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
        Converters = { new NullAsDefault() },
    };

    /// <summary>
    /// Only public fields are read and written here, because IncludeFields takes only public ones.
    /// Unity's JsonUtility also takes private fields marked SerializeField.
    /// </summary>
    private static void FieldsOnly(JsonTypeInfo info)
    {
        if (info.Kind == JsonTypeInfoKind.Object)
        {
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                if (info.Properties[i].AttributeProvider is PropertyInfo)
                {
                    info.Properties.RemoveAt(i);
                }
            }
        }
    }

    public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json, s_Options);
    public static string ToJson(object obj) => ToJson(obj, false);
    public static string ToJson(object obj, bool prettyPrint) => obj == null ? string.Empty : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? s_Pretty : s_Options);

    private sealed class NullAsDefault : JsonConverterFactory
    {
        public override bool CanConvert(Type type) => type.IsPrimitive || type.IsEnum;
        public override JsonConverter CreateConverter(Type type, JsonSerializerOptions options)
            => (JsonConverter) Activator.CreateInstance(typeof(NullAsDefault<>).MakeGenericType(type));
    }

    private sealed class NullAsDefault<T> : JsonConverter<T> where T : struct
    {
        private static readonly JsonSerializerOptions s_Plain = new() { NumberHandling = JsonNumberHandling.AllowReadingFromString };

        public override bool HandleNull => true;
        public override T Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options)
            => reader.TokenType == JsonTokenType.Null ? default : JsonSerializer.Deserialize<T>(ref reader, s_Plain);
        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) => JsonSerializer.Serialize(writer, value, s_Plain);
    }
}
