/*
 * Two control schemes, Default and New; Default is the zero default.
 */
namespace BennuGameObjects.Data
{
    public enum ControlScheme
    {
        Default, New
    }
}
