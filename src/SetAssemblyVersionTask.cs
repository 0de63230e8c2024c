using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Util;

namespace NAnt.Contrib.Tasks
{
    [TaskName("setassemblyversion")]
    public class SetAssemblyVersionTask : Task
    {
        private const string _mask = "([0-9]+)\\.([0-9]+)\\.([0-9*]+)([.]*)([0-9]*)";
        private const int _maskMatchCount = 6;
        private string _path = "build.number";
        private string _prefix = "sys.";
        private string _major = "1";
        private string _minor = "0";
        private string _build = "87";
        private string _revision = "0";
        private const string _assemblyVersion =
            "assembly: AssemblyVersion(\"";

        private struct VersionNumber
        {
            public int Major;
            public int Minor;
            public int Build;
            public int Revision;

            public VersionNumber(int major, int minor, int build, int revision)
            {
                Major = major;
                Minor = minor;
                Build = build;
                Revision = revision;
            }
        }

        /// <summary>
        /// The prefix of the project property that receives the version string.
        /// </summary>
        [TaskAttribute("prefix")]
        public string Prefix
        {
            get { return _prefix; }
            set { _prefix = StringUtils.ConvertEmptyToNull(value); }
        }

        /// <summary>
        /// Gets or sets the path and file name of the file that will have the 
        /// version updated.
        /// </summary>
        [StringValidator(AllowEmpty = false)]
        [TaskAttribute("path")]
        public string Path
        {
            // A relative path is resolved against the project on every access. The default
            // resolves "build.number".
            get { return Project.GetFullPath(_path); }
            set { _path = StringUtils.ConvertEmptyToNull(value); }
        }

        /// <summary>
        /// The Major value to include in the version number.
        /// </summary>
        [StringValidator(AllowEmpty = false)]
        [TaskAttribute("major")]
        public string Major
        {
            get { return _major; }
            set { _major = StringUtils.ConvertEmptyToNull(value); }
        }

        /// <summary>
        /// The Minor value to include in the version number.
        /// </summary>
        [StringValidator(AllowEmpty = false)]
        [TaskAttribute("minor")]
        public string Minor
        {
            get { return _minor; }
            set { _minor = StringUtils.ConvertEmptyToNull(value); }
        }

        /// <summary>
        /// The Build value to include in the version number.
        /// </summary>
        [StringValidator(AllowEmpty = false)]
        [TaskAttribute("build")]
        public string Build
        {
            get { return _build; }
            set { _build = StringUtils.ConvertEmptyToNull(value); }
        }

        /// <summary>
        /// The Revision value to include in the version number.
        /// </summary>
        [StringValidator(AllowEmpty = false)]
        [TaskAttribute("revision")]
        public string Revision
        {
            get { return _revision; }
            set { _revision = StringUtils.ConvertEmptyToNull(value); }
        }

        /// <summary>
        /// Creates a version number and sets the project property with the version string.
        /// </summary>
        protected override void ExecuteTask()
        {
            string version = SetVersionNumber();
            // With the default prefix the property is "sys.version". An empty prefix is stored as
            // null, which concatenates as nothing, so the property becomes "version".
            Project.Properties[Prefix + "version"] = version;
            Log(Level.Info, LogPrefix + "Build number '{0}'.", version);
        }

        private string ReadVersionString()
        {
            try {
                // Reads the whole file, because the version may appear anywhere in it.
                using (StreamReader sr = new StreamReader(Path))
                {
                    return (sr.ReadToEnd());
                }
            }
            catch(Exception e)
            {
                // Any I/O failure, including a missing file, is wrapped as a BuildException so the
                // build stops with the task's location.
                throw new BuildException(string.Format(CultureInfo.InvariantCulture, "Unable to read version number from {0}.", Path), Location,e);
            }
        }

        private void WriteVersionString(string oldbuildString, string buildString)
        {
            try
            {
                // The reader must be closed before the StreamWriter below reopens the same path
                // and truncates it for overwriting.
                StreamReader sr = new StreamReader(Path);
                string content= sr.ReadToEnd();
                sr.Close();
                // Replace swaps every occurrence of the matched text in the file, not only the
                // first one, so a matching version string elsewhere in the file also changes.
                content = content.Replace(oldbuildString, buildString);
                using (StreamWriter sw = new StreamWriter(Path))
                {
                    sw.Write(content);
                }
            }
            catch (Exception e)
            {
                throw new BuildException(string.Format(CultureInfo.InvariantCulture, "Unable to write version number to {0}.", Path), Location,e);
            }
        }
        private string ParseVersionString(string content)
        {
            //Parse assembly version numbers from file
            Regex regEx = new Regex(_mask);
            if (null != regEx)
            {
                // The search starts at the assembly version attribute when the file has one.
                Match match = regEx.Match(content, Math.Max(0, content.IndexOf(_assemblyVersion, StringComparison.Ordinal)));
                Log(Level.Info, LogPrefix + "Match assembly version length:'{0}'", match.Groups.Count);

                if (null == match || !match.Success) throw new BuildException(string.Format(CultureInfo.InvariantCulture, "Invalid build number string {0}.", content), Location);
                // Groups.Count counts the whole match plus the five groups, so a successful match
                // of this pattern gives 6.
                if (_maskMatchCount != match.Groups.Count) throw new BuildException(string.Format(CultureInfo.InvariantCulture, "Invalid build number string {0}.", content), Location);

                string groups = match.Groups[1].Value;
                for (int index = 2; index < match.Groups.Count; index++)
                {
                    groups += ":" + match.Groups[index].Value;
                }

                Log(Level.Info, LogPrefix + "Match assembly version length\t" + match.Groups[0].Value + "\n" + groups);

                // Returns the whole matched text of the first match from the attribute on, or in the
                // whole file when it has none. This is the exact string that WriteVersionString
                // searches for.
                return (match.Groups[0].Value);
            }

            throw new BuildException(string.Format(CultureInfo.InvariantCulture, "Failed to create a regex object using mask {0}.", _mask), Location);
        }

        /// <summary>
        /// Reads the file, finds the old version, writes the new one and returns it. The file is
        /// read twice in total.
        /// </summary>
        private string SetVersionNumber()
        {
            string content = ReadVersionString();
            string oldVersionString = ParseVersionString(content);
            string newVersionString = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}", this.Major, this.Minor, this.Build, this.Revision);
            
            WriteVersionString(oldVersionString,newVersionString);
            return newVersionString;
        }
    }
}
