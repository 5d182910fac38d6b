using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// Zenject initializable; Args is null until Initialize runs.
    /// </summary>
    public class CommandLine : IInitializable
    {
        private string[] args;

        public void Initialize()
        {
            // The first element is normally the executable path, not a user argument.
            args = System.Environment.GetCommandLineArgs();
        }

        public string[] Args => args;
    }
}
