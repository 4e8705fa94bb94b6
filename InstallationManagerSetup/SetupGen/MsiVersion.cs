using System;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Version of an MSI product ("major.minor.build[.revision]"). As Windows Installer does, only
    /// major, minor and build are compared.
    /// </summary>
    public class MsiVersion : IComparable<MsiVersion>
    {
        private readonly Version version;

        /// <summary>
        /// Creates the version 0.0.0.
        /// </summary>
        public MsiVersion()
        {
            this.version = new Version(0, 0, 0);
        }

        /// <summary>
        /// Parses a version "a.b.c[.d]"; throws on a text that is no version.
        /// </summary>
        /// <param name="versionString">The version text.</param>
        public MsiVersion(string versionString)
        {
            // Version needs at least major and minor, so "1" alone throws.
            this.version = new Version(versionString);
        }

        /// <summary>
        /// Compares major, minor and build of both versions.
        /// </summary>
        public int CompareTo(MsiVersion other)
        {
            if (ReferenceEquals(other, null))
            {
                // Any version is higher than null.
                return 1;
            }
            Version mine = new Version(this.version.Major, this.version.Minor, Math.Max(this.version.Build, 0));
            Version theirs = new Version(other.version.Major, other.version.Minor, Math.Max(other.version.Build, 0));
            return mine.CompareTo(theirs);
        }

        /// <summary>
        /// True if the left version is higher.
        /// </summary>
        public static bool operator >(MsiVersion left, MsiVersion right)
        {
            // left must not be null; a null right counts as lower.
            return left.CompareTo(right) > 0;
        }

        /// <summary>
        /// True if the left version is lower.
        /// </summary>
        public static bool operator <(MsiVersion left, MsiVersion right)
        {
            return left.CompareTo(right) < 0;
        }

        /// <summary>
        /// True if both are null or both have the same major, minor and build.
        /// </summary>
        public static bool operator ==(MsiVersion left, MsiVersion right)
        {
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return ReferenceEquals(left, right);
            }
            return left.CompareTo(right) == 0;
        }

        /// <summary>
        /// True if the versions differ.
        /// </summary>
        public static bool operator !=(MsiVersion left, MsiVersion right)
        {
            return !(left == right);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return this == (obj as MsiVersion);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Uses the same fields as CompareTo, so equal versions hash alike. For example, 1.2.3
            // gives (1<<20)^(2<<10)^3 = 1050627.
            return (this.version.Major << 20) ^ (this.version.Minor << 10) ^ Math.Max(this.version.Build, 0);
        }

        /// <summary>
        /// The version as it was given.
        /// </summary>
        public override string ToString()
        {
            // Includes the revision, so two equal versions can print differently.
            return this.version.ToString();
        }
    }
}
