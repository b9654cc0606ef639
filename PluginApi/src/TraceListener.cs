/// <summary>
/// Passes trace output to Zalbevan.Tracer, with the severity chosen from a level tag found in the
/// text.
/// </summary>
internal class TraceListener : System.Diagnostics.TraceListener
{
    /// <summary>
    /// Fragments are held until WriteLine, so text written in pieces is classified and traced as
    /// one message.
    /// </summary>
    public override void Write(string msg)
    {
        lock (this.builder)
        {
            this.builder.Append(msg);
        }
    }

    /// <summary>
    /// Any buffered fragments are joined with this text and the buffer is emptied. The lock covers
    /// both the join and the dispatch, so lines from several threads are not mixed.
    /// </summary>
    public override void WriteLine(string msg)
    {
        lock (this.builder)
        {
            if (this.builder.Length > 0)
            {
                this.builder.Append(msg);
                msg = this.builder.ToString();
                this.builder.Clear();
            }
            // Tags are tested in order and the first match wins. INFO and WARN carry two spaces so
            // that every tag is five characters wide. For example, "WARN  plugin started" goes to
            // Warning, and text with no tag goes to Trace.
            if (msg.Contains("INFO  plugin"))
            {
                Zalbevan.Tracer.Verbose(msg);
                return;
            }
            if (msg.Contains("DEBUG plugin"))
            {
                Zalbevan.Tracer.Trace(msg);
                return;
            }
            if (msg.Contains("WARN  plugin"))
            {
                Zalbevan.Tracer.Warning(msg);
                return;
            }
            if (msg.Contains("ERROR plugin"))
            {
                Zalbevan.Tracer.Error(msg);
                return;
            }
            if (msg.Contains("FATAL plugin"))
            {
                Zalbevan.Tracer.Fatal(msg);
                return;
            }
            Zalbevan.Tracer.Trace(msg);
        }
    }

    private readonly System.Text.StringBuilder builder = new System.Text.StringBuilder();
}
