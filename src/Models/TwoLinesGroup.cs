namespace Transmission.Manager.Models;

/// <summary>
/// One labelled value, grouped by Category.
/// </summary>
public class TwoLinesGroup(string category, string field, string value) {
    public string Category { get; } = category;
    public string Field { get; } = field;
    public string Value { get; } = value;
}
