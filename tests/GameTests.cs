using Play;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Builds the start's scene afresh and drives it through the frame step in simulated time.</summary>
    public static class TestScene
    {
        public static Driver Start(SceneOptions options = null, string prefsFile = null)
        {
            Engine.Clear();
            options = options ?? new SceneOptions();
            options.PrefsFile = prefsFile ?? options.PrefsFile;
            Driver driver = new Driver(SceneBuilder.Build(options));
            driver.Out = new System.IO.StringWriter();
            driver.Run(1f);
            return driver;
        }
    }
}
