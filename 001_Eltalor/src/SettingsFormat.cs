/*
 * File formats Settings chooses between when reading and writing its values.
 */
namespace Eltalor
{
    public enum SettingsFormat
    {
        Binary,
        SOAP,
        Xml,
        Ini,
    }
}
