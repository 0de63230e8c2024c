using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using NAnt.Contrib.Tasks;
using NAnt.Core;
using NAnt.Core.Attributes;

namespace NAnt.Contrib.Example
{
    /// <summary>
    /// Does the build tool's part: runs the setassemblyversion task on the current directory, with
    /// its attributes given as name=value arguments.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the task and prints the property that it set; returns 1 when the build stops.
        /// </summary>
        public static int Main(string[] args)
        {
            Project project = new Project(Directory.GetCurrentDirectory());
            SetAssemblyVersionTask task = new SetAssemblyVersionTask();
            task.Project = project;
            foreach (string arg in args)
            {
                string[] pair = arg.Split('=', 2);
                foreach (PropertyInfo property in typeof(SetAssemblyVersionTask).GetProperties())
                {
                    TaskAttributeAttribute attribute = property.GetCustomAttribute<TaskAttributeAttribute>();
                    if (attribute != null && attribute.Name == pair[0])
                    {
                        property.SetValue(task, pair[1]);
                    }
                }
            }
            try
            {
                task.Execute();
            }
            catch (BuildException e)
            {
                Console.Error.WriteLine(e.Message);
                if (e.InnerException != null)
                {
                    Console.Error.WriteLine(e.InnerException.Message);
                }
                return 1;
            }
            foreach (KeyValuePair<string, string> property in project.Properties)
            {
                Console.WriteLine("{0} = {1}", property.Key, property.Value);
            }
            return 0;
        }
    }
}
