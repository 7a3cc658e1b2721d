/// <summary>
/// Holds one public, writable string field, set from the constructor argument without checks.
/// </summary>
public class NameHolder {
    public string name;
    public NameHolder(string value) {
        name = value;
    }
}
