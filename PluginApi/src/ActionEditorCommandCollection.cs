/*
 * Command store that uses the inherited lookups unchanged.
 */
namespace Zalbevan
{
    public class ActionEditorCommandCollection : ActionEditorActionCollection<ActionEditorCommand> { }
}
