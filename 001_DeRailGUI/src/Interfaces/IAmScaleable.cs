/*
 * Contract for controls that expose a scale alongside a full size value.
 */
namespace DeRailGUI.Interfaces
{
    public interface IAmScaleable
    {
        float FullSize { get; set; }
        float Scale { get; set; }
    }
}
