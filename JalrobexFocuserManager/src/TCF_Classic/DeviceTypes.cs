namespace Jalrobex.TCF_Classic
{
    /// <summary>
    /// The focuser types, in the order of the focuser's stored value TY.
    /// </summary>
    public enum DeviceTypes
    {
        TCF_S,
        TCF_S_i,
        TCF_Si,
        TCF_Si_i
    }

    /// <summary>
    /// The temperature compensation modes, as the letters the focuser stores in MO.
    /// </summary>
    public static class TempCompModes
    {
        public const char TEMPCOMP_A = 'A';
        public const char TEMPCOMP_B = 'B';
    }
}
