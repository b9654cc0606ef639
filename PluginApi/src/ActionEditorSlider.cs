/*
 * A number selector that passes the Slider control type, with name, label and description going
 * straight to the base.
 */
namespace Zalbevan
{
    public class ActionEditorSlider : ActionEditorNumberSelector
    {
        public ActionEditorSlider(string name, string labelText, string description = null)
            : base(ActionEditorControlType.Slider, name, labelText, description)
        {
        }
    }
}
