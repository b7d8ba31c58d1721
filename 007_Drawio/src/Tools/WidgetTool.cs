namespace Drawio.Tools
{
    /// <summary>
    /// A tool that adds nothing of its own, so all behaviour comes from Tool.
    /// </summary>
    internal sealed class WidgetTool : Tool
    {
        public WidgetTool(Driver driver) : base(driver)
        {
        }
    }
}
