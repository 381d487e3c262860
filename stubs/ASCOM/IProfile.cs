// Stand-in for ASCOM's IProfile, which no registry here serves: only the members this project calls.
namespace ASCOM.Standard.Interfaces
{
    /// <summary>
    /// A store of named string values, such as one device instance's settings.
    /// </summary>
    public interface IProfile
    {
        bool ContainsKey(string key);

        /// <summary>
        /// The stored value, or defaultValue when the key is not stored.
        /// </summary>
        string GetValue(string key, string defaultValue = "");

        void WriteValue(string key, string value);

        /// <summary>
        /// Deletes every stored value.
        /// </summary>
        void Clear();
    }
}
