namespace ImportFromGalraNex;

/// <summary>
/// Gives Path.TrimEndingDirectorySeparator, which Mono's class library lacks, as a static extension.
/// </summary>
internal static class PathExtensions
{
    extension(Path)
    {
        /// <summary>
        /// Removes one trailing directory separator, unless the path is only its root.
        /// </summary>
        public static string TrimEndingDirectorySeparator(string path) =>
            path.Length > (Path.GetPathRoot(path)?.Length ?? 0) &&
            (path.EndsWith(Path.DirectorySeparatorChar) || path.EndsWith(Path.AltDirectorySeparatorChar))
                ? path[..^1]
                : path;
    }
}
