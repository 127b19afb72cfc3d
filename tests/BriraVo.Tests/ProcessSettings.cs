using System;
using Xunit;

namespace BriraVo.Tests
{
    /// <summary>
    /// The stand-ins read process-wide environment settings, so the tests that set them run one
    /// at a time.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class ProcessSettings
    {
        public const string Name = "Process settings";

        public static void Set(string name, string value)
        {
            Environment.SetEnvironmentVariable(name, value);
        }
    }
}
