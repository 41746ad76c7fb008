namespace Transmission.Manager.Models;

/// <summary>
/// A language the app offers; an empty Code follows the device.
/// </summary>
public class Language(string name, string code) {
    public string Name { get; } = name;
    public string Code { get; } = code;
}
