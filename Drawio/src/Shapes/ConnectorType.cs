/*
 * Two connector kinds; Standard is zero, so it is the default.
 */
namespace Drawio.Shapes
{
    public enum ConnectorType
    {
        Standard,
        Dash
    }
}
