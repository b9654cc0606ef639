namespace Zalbevan
{
    using System;
    using System.IO;

    /// <summary>
    /// The stable id of this installation: a GUID made on first use and kept in a file under the
    /// application's data folder, so every later run reports the same id.
    /// </summary>
    public class InstanceUniqueId
    {
        private static readonly Lazy<InstanceUniqueId> _lazy = new Lazy<InstanceUniqueId>(() => new InstanceUniqueId());

        public static InstanceUniqueId Instance => _lazy.Value;

        public String UniqueId { get; }

        private InstanceUniqueId()
        {
            var filePath = Path.Combine(Helpers.GetZalbevanDataDirectory(), "InstanceUniqueId");

            // An existing id is kept only if it still reads as a GUID; otherwise a new one replaces it.
            if (File.Exists(filePath) && IoHelpers.TryReadTextFile(filePath, out var text) && Guid.TryParse(text.Trim(), out var guid))
            {
                this.UniqueId = guid.ToString();
                return;
            }

            this.UniqueId = Guid.NewGuid().ToString();
            // If the file cannot be written, the new id still serves this run.
            if (!IoHelpers.WriteTextFile(filePath, this.UniqueId))
            {
                Tracer.Warning($"Cannot save the instance id to '{filePath}'");
            }
        }
    }
}
