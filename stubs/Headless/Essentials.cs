// Stand-in for the phone platform's Essentials: preferences kept in a JSON file, the app's info, an e-mail
// composer that prints the message, and a file picker that hands over the file the user of the host names.
using System.Reflection;
using System.Reflection.Emit;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Storage;

namespace Headless;

/// <summary>Calls an Essentials API's internal static setter (Preferences.SetDefault, AppInfo.SetCurrent, ...).</summary>
public static class EssentialsHooks
{
    public static void Set(Type holder, string method, params object[] args) =>
        holder.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, args);
}

/// <summary>Preferences kept in one JSON file: { sharedName: { key: value } }.</summary>
public sealed class JsonPreferences(string path) : IPreferences
{
    private readonly Dictionary<string, Dictionary<string, JsonElement>> _data = File.Exists(path)
        ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, JsonElement>>>(File.ReadAllText(path))!
        : new();

    private Dictionary<string, JsonElement>? Bag(string? shared, bool create = false)
    {
        shared ??= "";
        if (!_data.TryGetValue(shared, out var b) && create) _data[shared] = b = new();
        return b;
    }

    private void Save() => File.WriteAllText(path, JsonSerializer.Serialize(_data, new JsonSerializerOptions { WriteIndented = true }));

    public bool ContainsKey(string key, string? sharedName = null) => Bag(sharedName)?.ContainsKey(key) == true;
    public void Remove(string key, string? sharedName = null) { if (Bag(sharedName)?.Remove(key) == true) Save(); }
    public void Clear(string? sharedName = null) { _data.Remove(sharedName ?? ""); Save(); }
    /// <summary>
    /// Any JSON-serializable type is accepted here, whereas MAUI's Preferences throws
    /// NotSupportedException for types outside its fixed list.
    /// </summary>
    public void Set<T>(string key, T value, string? sharedName = null)
    {
        if (value is null) { Remove(key, sharedName); return; }
        Bag(sharedName, true)![key] = JsonSerializer.SerializeToElement(value);
        Save();
    }
    public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
        Bag(sharedName) is { } b && b.TryGetValue(key, out var v) ? v.Deserialize<T>()! : defaultValue;
}

public sealed class HostAppInfo(string name, Version version) : IAppInfo
{
    public string PackageName => "host." + name;
    public string Name => name;
    public string VersionString => version.ToString(3);
    public Version Version => version;
    public string BuildString => version.Revision.ToString();
    /// <summary>
    /// Does nothing here, whereas MAUI opens the app's page in the system settings.
    /// </summary>
    public void ShowSettingsUI() { }
    /// <summary>
    /// Always Light here, whereas MAUI reports the system's current theme.
    /// </summary>
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

/// <summary>Opens no mail app: prints and keeps the message it is handed.</summary>
public sealed class HostEmail : IEmail
{
    public readonly List<EmailMessage> Composed = new();
    /// <summary>
    /// Always true here, whereas MAUI reports whether the device can compose e-mail.
    /// </summary>
    public bool IsComposeSupported => true;
    public Task ComposeAsync(EmailMessage? message)
    {
        Composed.Add(message!);
        Console.WriteLine($"[e-mail] to {string.Join(", ", message!.To)}: {message.Subject}\n{message.Body}");
        return Task.CompletedTask;
    }
}

/// <summary>Hands over the files the user of the host named, in turn; none named is a cancelled pick.</summary>
public sealed class HostFilePicker : IFilePicker
{
    public Queue<string> Paths { get; } = new();
    /// <summary>
    /// The options, file types included, are ignored here, whereas MAUI's picker limits the choice
    /// by them.
    /// </summary>
    public Task<FileResult?> PickAsync(PickOptions? options = null) =>
        Task.FromResult(Paths.Count == 0 ? null : HostFiles.Open(Paths.Dequeue()));
    public Task<IEnumerable<FileResult?>> PickMultipleAsync(PickOptions? options = null) =>
        Task.FromResult(Paths.Select(HostFiles.Open).ToList().AsEnumerable())!;
}

/// <summary>
/// A FileResult whose OpenReadAsync reads the real file: a subclass overriding the internal
/// FileBase.PlatformOpenReadAsync, emitted in an assembly allowed to see Essentials' internals.
/// </summary>
public static class HostFiles
{
    private static readonly Lazy<Type> FileResultType = new(Emit);

    public static FileResult Open(string path) => (FileResult)Activator.CreateInstance(FileResultType.Value, Path.GetFullPath(path))!;

    private static Type Emit()
    {
        var baseMethod = typeof(FileBase).GetMethod("PlatformOpenReadAsync", BindingFlags.NonPublic | BindingFlags.Instance)!;
        var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("HostFiles"), AssemblyBuilderAccess.Run);
        var module = assembly.DefineDynamicModule("HostFiles");
        var attribute = module.DefineType("System.Runtime.CompilerServices.IgnoresAccessChecksToAttribute", TypeAttributes.Public, typeof(Attribute));
        var attributeCtor = attribute.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, [typeof(string)]);
        var il = attributeCtor.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Call, typeof(Attribute).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes)!);
        il.Emit(OpCodes.Ret);
        var attributeType = attribute.CreateType();
        assembly.SetCustomAttribute(new CustomAttributeBuilder(attributeType.GetConstructor([typeof(string)])!, ["Microsoft.Maui.Essentials"]));

        var type = module.DefineType("HostFileResult", TypeAttributes.Public, typeof(FileResult));
        var ctor = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, [typeof(string)]);
        il = ctor.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Call, typeof(FileResult).GetConstructor([typeof(string)])!);
        il.Emit(OpCodes.Ret);
        var open = type.DefineMethod("PlatformOpenReadAsync", MethodAttributes.Assembly | MethodAttributes.Virtual | MethodAttributes.HideBySig, typeof(Task<Stream>), Type.EmptyTypes);
        il = open.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Call, typeof(FileBase).GetProperty("FullPath")!.GetGetMethod()!);
        il.Emit(OpCodes.Call, typeof(File).GetMethod("OpenRead", [typeof(string)])!);
        il.Emit(OpCodes.Call, typeof(Task).GetMethod("FromResult")!.MakeGenericMethod(typeof(Stream)));
        il.Emit(OpCodes.Ret);
        type.DefineMethodOverride(open, baseMethod);
        return type.CreateType();
    }
}
