using System;
using System.IO;
using NAnt.Contrib.Tasks;
using NAnt.Core;
using Xunit;

namespace NAnt.Contrib.Tests
{
    /// <summary>
    /// Runs the task as the host does, on a project with a new temporary base directory.
    /// </summary>
    public class SetAssemblyVersionTaskTests : IDisposable
    {
        private readonly string _directory = Directory.CreateTempSubdirectory().FullName;
        private readonly SetAssemblyVersionTask _task = new SetAssemblyVersionTask();

        /// <summary>
        /// Gives the task a project whose base directory is the new temporary directory.
        /// </summary>
        public SetAssemblyVersionTaskTests()
        {
            _task.Project = new Project(_directory);
        }

        /// <summary>
        /// Deletes the base directory.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(_directory, true);
        }

        /// <summary>
        /// The defaults stamp build.number with 1.0.87.0 and set sys.version.
        /// </summary>
        [Fact]
        public void DefaultsRewriteBuildNumberAndSetSysVersion()
        {
            File.WriteAllText(Path.Combine(_directory, "build.number"), "3.2.1\n");
            _task.Execute();
            Assert.Equal("1.0.87.0\n", File.ReadAllText(Path.Combine(_directory, "build.number")));
            Assert.Equal("1.0.87.0", _task.Project.Properties["sys.version"]);
        }

        /// <summary>
        /// Given attributes stamp every occurrence of the attribute's version in the named file, not
        /// an earlier version in a comment, and set the prefixed property.
        /// </summary>
        [Fact]
        public void GivenAttributesRewriteEveryOccurrenceAndSetVersion()
        {
            string text = "// Runtime Version:4.0.30319.42000\nusing System.Reflection;\n[assembly: AssemblyVersion(\"{0}\")]\n[assembly: AssemblyFileVersion(\"{0}\")]\n";
            File.WriteAllText(Path.Combine(_directory, "AssemblyInfo.cs"), string.Format(text, "1.2.*"));
            _task.Path = "AssemblyInfo.cs";
            _task.Major = "2";
            _task.Minor = "1";
            _task.Build = "5";
            _task.Revision = "3";
            _task.Prefix = "";
            _task.Execute();
            Assert.Equal(string.Format(text, "2.1.5.3"), File.ReadAllText(Path.Combine(_directory, "AssemblyInfo.cs")));
            Assert.Equal("2.1.5.3", _task.Project.Properties["version"]);
        }

        /// <summary>
        /// A missing file, or a file with no version, stops the build.
        /// </summary>
        [Fact]
        public void MissingFileOrVersionStopsTheBuild()
        {
            BuildException missing = Assert.Throws<BuildException>(() => _task.Execute());
            Assert.StartsWith("Unable to read version number from", missing.Message);
            File.WriteAllText(Path.Combine(_directory, "build.number"), "no version here");
            BuildException invalid = Assert.Throws<BuildException>(() => _task.Execute());
            Assert.StartsWith("Invalid build number string", invalid.Message);
        }
    }
}
