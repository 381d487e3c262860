/*
 * Holds one compile-time boolean constant, AppBundle, fixed at true; C# copies const values into
 * the code that uses them.
 */
namespace TCF_S.Alpaca.macOS
{
    public static class AppConstants
    {
        public const bool AppBundle = true;
    }
}
