namespace Jalrobex.Interfaces
{
    /// <summary>
    /// A device the server can connect to.
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// Setting true connects and false disconnects; setting the current state does nothing.
        /// </summary>
        bool Connected { get; set; }
    }
}
