namespace Zalbevan.Service.PluginHost
{
    using System;

    /// <summary>
    /// The serializable name, display name and description of a plugin item, as the plugin-host
    /// service sends it to its user interface.
    /// </summary>
    public class BaseModel
    {
        public String Name { get; set; }

        public String DisplayName { get; set; }

        public String Description { get; set; }

        public BaseModel()
        {
        }

        public BaseModel(String name, String displayName, String description)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.Description = description;
        }
    }
}
