using System;

namespace Torritix.Obviria.FrameworkCore.IO
{
    /// <summary>
    /// Names the character that separates the parts of a <see cref="Path{TSeparator}"/>.
    /// </summary>
    public interface IPathSeparator
    {
        char Separator { get; }
    }

    public struct BackSlash : IPathSeparator
    {
        public char Separator => '\\';
    }

    /// <summary>
    /// A key path split into its parts by the separator that TSeparator names; empty parts are
    /// dropped.
    /// </summary>
    public sealed class Path<TSeparator> where TSeparator : struct, IPathSeparator
    {
        private static readonly char _Separator = default(TSeparator).Separator;
        private readonly string[] _Parts;

        public Path(string path)
        {
            _Parts = (path ?? string.Empty).Split(new[] { _Separator }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static explicit operator string[](Path<TSeparator> path) => (string[]) path._Parts.Clone();

        public override string ToString() => string.Join(_Separator.ToString(), _Parts);
    }
}
