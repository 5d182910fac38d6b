// Stand-in for the Unity editor's Package Manager client: a local package ("file:" a package folder or a .tgz tarball holding a
// package.json with its name) is written into Packages/manifest.json's dependencies; no package registry can be reached here,
// so a package named for a registry fails with the Package Manager's error. A request completes at once.
using System;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Nodes;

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
            if (!identifier.StartsWith("file:", StringComparison.Ordinal))
                return new Requests.AddRequest(new Error("Unable to add package [" + identifier + "]:\n  Cannot connect to the package registry: no network access."));
            string path = identifier.Substring("file:".Length);
            string name;
            try { name = PackageName(Path.IsPathRooted(path) ? path : Path.Combine(EditorReflection.ProjectFolder, "Packages", path)); }
            catch (Exception e) when (e is IOException || e is JsonException || e is InvalidDataException || e is UnauthorizedAccessException) { name = null; }
            if (string.IsNullOrEmpty(name))
                return new Requests.AddRequest(new Error("Unable to add package [" + identifier + "]:\n  The file [" + path + "] is not a valid package: its package.json has no name."));
            string manifest = Path.Combine(EditorReflection.ProjectFolder, "Packages", "manifest.json");
            JsonNode root = File.Exists(manifest) ? JsonNode.Parse(File.ReadAllText(manifest)) : new JsonObject();
            if (root["dependencies"] == null) root["dependencies"] = new JsonObject();
            root["dependencies"][name] = identifier;
            Directory.CreateDirectory(Path.GetDirectoryName(manifest));
            File.WriteAllText(manifest, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            return new Requests.AddRequest(null);
        }

        // The "name" of the package.json at the folder's root, or of package/package.json in a gzipped tarball.
        static string PackageName(string path)
        {
            if (Directory.Exists(path))
                return File.Exists(Path.Combine(path, "package.json")) ? NameOf(File.ReadAllText(Path.Combine(path, "package.json"))) : null;
            using (var tar = new TarReader(new GZipStream(File.OpenRead(path), CompressionMode.Decompress)))
                for (TarEntry entry = tar.GetNextEntry(); entry != null; entry = tar.GetNextEntry())
                    if (entry.Name.TrimStart('.', '/') == "package/package.json" && entry.DataStream != null)
                        return NameOf(new StreamReader(entry.DataStream).ReadToEnd());
            return null;
        }

        static string NameOf(string json) => JsonNode.Parse(json)?["name"]?.GetValue<string>();
    }
}

namespace UnityEditor.PackageManager.Requests
{
    public class AddRequest
    {
        public bool IsCompleted => true;
        public StatusCode Status => Error == null ? StatusCode.Success : StatusCode.Failure;
        public Error Error { get; }

        internal AddRequest(Error error) { Error = error; }
    }
}
