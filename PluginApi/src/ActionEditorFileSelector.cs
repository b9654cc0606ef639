namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    public class ActionEditorFileSelector : ActionEditorTextboxBase<ActionEditorFileSelector>
    {
        public String DialogTitle { get; private set; }
        public String InitialDirectory { get; private set; }

        private readonly List<String> _filters = new();
        public List<String> Filters => this._filters;

        public ActionEditorFileSelector(String name, String labelText, String description = null) : base(ActionEditorControlType.FileSelector, name, labelText, description)
        {
            // The dialog title falls back to the label text until SetDialogTitle replaces it.
            this.DialogTitle = labelText;
        }

        /// <summary>
        /// Sets the title of the dialog.
        /// </summary>
        public ActionEditorFileSelector SetDialogTitle(String dialogTitle)
        {
            this.DialogTitle = dialogTitle;
            return this;
        }

        /// <summary>
        /// Sets the directory to display when the dialog is first shown.
        /// </summary>
        public ActionEditorFileSelector SetInitialDirectory(String initialDirectory)
        {
            this.InitialDirectory = initialDirectory;
            return this;
        }

        /// <summary>
        /// Adds a file filter section to the dialog.
        /// </summary>
        public ActionEditorFileSelector AddFilter(String filter, String displayName)
        {
            // Each call appends two entries, filter then display name, e.g. "*.txt" then "Text
            // files"; readers of Filters must take them in pairs.
            this.Filters.Add(filter);
            this.Filters.Add(displayName);
            return this;
        }
    }
}
