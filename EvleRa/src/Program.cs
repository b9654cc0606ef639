/*
 * Hands command-line arguments to Application and returns its exit code.
 */
namespace Zalbevan.EvleRa
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            return new Application(args).Run();
        }
    }
}
