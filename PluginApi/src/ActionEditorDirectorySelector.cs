/*
 * Describes a directory-picker control built on the textbox base, with a dialog title and starting
 * directory set through chained setters.
 */
namespace Zalbevan
{
    using System;

    public class ActionEditorDirectorySelector : ActionEditorTextboxBase<ActionEditorDirectorySelector>
    {
        public String DialogTitle { get; private set; }
        public String InitialDirectory { get; private set; }

        public ActionEditorDirectorySelector(String name, String labelText, String description = null) : base(ActionEditorControlType.DirectorySelector, name, labelText, description)
        {
            // The dialog title defaults to the label text until SetDialogTitle replaces it;
            // InitialDirectory stays null unless set.
            this.DialogTitle = labelText;
        }

        public ActionEditorDirectorySelector SetDialogTitle(String dialogTitle)
        {
            this.DialogTitle = dialogTitle;
            return this;
        }

        public ActionEditorDirectorySelector SetInitialDirectory(String initialDirectory)
        {
            this.InitialDirectory = initialDirectory;
            return this;
        }
    }
}
