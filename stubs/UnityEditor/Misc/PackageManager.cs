// Stand-in for the Unity editor's Package Manager client: it is not here, so a request completes at once as failed and says so.
namespace UnityEditor.PackageManager
{
    public enum StatusCode { InProgress, Success, Failure }

    public class Error
    {
        public string message { get; }

        internal Error(string message) { this.message = message; }
    }

    public static class Client
    {
        public static Requests.AddRequest Add(string identifier)
        {
            return new Requests.AddRequest(new Error("The Package Manager is not available here: " + identifier + " was not added."));
        }
    }
}

namespace UnityEditor.PackageManager.Requests
{
    public class AddRequest
    {
        public bool IsCompleted => true;
        public StatusCode Status => StatusCode.Failure;
        public Error Error { get; }

        internal AddRequest(Error error) { Error = error; }
    }
}
