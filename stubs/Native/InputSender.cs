// Stand-in for the input injection of the Windows native layer (keyboard and mouse input sent to the
// system), which is not rebuilt here. Nothing reaches the system: each input the keyboard and mouse
// stand-ins would send is described in one line, raised through InputSent for a host to show, and
// written to the console when nobody listens.
namespace Zalbevan.NewInputSender
{
    using System;

    /// <summary>
    /// Records the keyboard and mouse input that would be sent.
    /// </summary>
    public static class InputSender
    {
        /// <summary>
        /// The sender is the stand-in that sends; the argument describes the input.
        /// </summary>
        public static event EventHandler<String> InputSent;

        public static void Send(Object sender, String input)
        {
            Tracer.Trace($"InputSender: {input}");

            var inputSent = InputSender.InputSent;
            if (inputSent != null)
            {
                inputSent(sender, input);
            }
            else
            {
                Console.WriteLine(input);
            }
        }
    }
}
