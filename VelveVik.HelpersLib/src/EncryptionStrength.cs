/*
 * Encryption strength levels with explicit integer values, so casting High to int yields 256.
 */
namespace VelveVik.HelpersLib
{
    public enum EncryptionStrength
    {
        Low = 128,
        Medium = 192,
        High = 256
    }
}
