namespace Transmission.Manager.Models;

/// <summary>
/// A saved Transmission server; AppSettings stores the list as JSON and keeps the password encrypted.
/// </summary>
public class Server {
    public string Name { get; set; } = "";
    public string Protocol { get; set; } = "HTTP";
    public string Address { get; set; } = "";
    public int Port { get; set; }
    public bool Authentication { get; set; }
    public string UserName { get; set; } = "";
    public string Password { get; set; } = "";
    public bool Active { get; set; }
}
