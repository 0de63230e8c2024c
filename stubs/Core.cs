// A plain stand-in for the core library of the build tool that loads the task: no registry serves
// it here, so it holds only the members that the task and the example program call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using NAnt.Core.Attributes;

namespace NAnt.Core
{
    /// <summary>
    /// The level of a log message.
    /// </summary>
    public enum Level
    {
        Info
    }

    /// <summary>
    /// The place in the build file of the element that runs a task.
    /// </summary>
    public class Location
    {
    }

    /// <summary>
    /// The error that stops the build.
    /// </summary>
    public class BuildException : Exception
    {
        /// <summary>
        /// Creates the error with its message and the location where it happened.
        /// </summary>
        public BuildException(string message, Location location)
            : base(message)
        {
        }

        /// <summary>
        /// Creates the error with its message, its location and the error that caused it.
        /// </summary>
        public BuildException(string message, Location location, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The project that a build file describes: its base directory and its properties.
    /// </summary>
    public class Project
    {
        private readonly string _baseDirectory;
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        /// <summary>
        /// Creates a project whose relative paths are resolved against the given directory.
        /// </summary>
        public Project(string baseDirectory)
        {
            _baseDirectory = baseDirectory;
        }

        /// <summary>
        /// The project's properties by name.
        /// </summary>
        public Dictionary<string, string> Properties
        {
            get { return _properties; }
        }

        /// <summary>
        /// Resolves a path against the project's base directory.
        /// </summary>
        public string GetFullPath(string path)
        {
            return System.IO.Path.GetFullPath(path, _baseDirectory);
        }
    }

    /// <summary>
    /// The base of a task that a build file element runs.
    /// </summary>
    public abstract class Task
    {
        private Project _project;
        private readonly Location _location = new Location();

        /// <summary>
        /// The project that the task runs in.
        /// </summary>
        public Project Project
        {
            get { return _project; }
            set { _project = value; }
        }

        /// <summary>
        /// The place of the task's element in the build file.
        /// </summary>
        public Location Location
        {
            get { return _location; }
        }

        /// <summary>
        /// The task's name in brackets, to start its log messages with.
        /// </summary>
        public string LogPrefix
        {
            get { return "[" + GetType().GetCustomAttribute<TaskNameAttribute>().Name + "] "; }
        }

        /// <summary>
        /// Writes a formatted message to the console.
        /// </summary>
        public void Log(Level messageLevel, string message, params object[] args)
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, message, args));
        }

        /// <summary>
        /// Runs the task.
        /// </summary>
        public void Execute()
        {
            ExecuteTask();
        }

        /// <summary>
        /// Does the task's work.
        /// </summary>
        protected abstract void ExecuteTask();
    }
}

namespace NAnt.Core.Attributes
{
    /// <summary>
    /// Names the build file element that runs a task.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TaskNameAttribute : Attribute
    {
        private readonly string _name;

        /// <summary>
        /// Names the element.
        /// </summary>
        public TaskNameAttribute(string name)
        {
            _name = name;
        }

        /// <summary>
        /// The element's name.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }
    }

    /// <summary>
    /// Names the build file attribute that sets a task's property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class TaskAttributeAttribute : Attribute
    {
        private readonly string _name;

        /// <summary>
        /// Names the attribute.
        /// </summary>
        public TaskAttributeAttribute(string name)
        {
            _name = name;
        }

        /// <summary>
        /// The attribute's name.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }
    }

    /// <summary>
    /// Describes the strings that a task's property takes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class StringValidatorAttribute : Attribute
    {
        private bool _allowEmpty = true;

        /// <summary>
        /// Whether an empty string is allowed.
        /// </summary>
        public bool AllowEmpty
        {
            get { return _allowEmpty; }
            set { _allowEmpty = value; }
        }
    }
}

namespace NAnt.Core.Util
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// Returns null for an empty string, else the string itself.
        /// </summary>
        public static string ConvertEmptyToNull(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
